/*
 * Drives the monitor page shown for the PLC held in ClickPLC.SelectedPLC. On construction it reads
 * that PLC's JSON settings for the matching account and counts the data view and code reader lists
 * marked for use. It also copies the three status values for system monitor, error history and
 * project information. SetFramesState turns those counts and statuses into enabled or disabled
 * tile images and label colours. OnPageLoad then applies theme colours, highlights the Monitor or
 * PLC tab and loads the recent-items list from the PLC's database. The tap commands read the same
 * counts to either show a toast or navigate, and they record or replay recent items using a shared
 * module text.
 */
using CommunityToolkit.Mvvm.Messaging;
using RemotePLC.Messages;
using RemotePLC.Models;
using RemotePLC.Models.JsonData;
using RemotePLC.Models.SQLite;
using RemotePLC.PopupViewModels;
using RemotePLC.Resources;
using RemotePLC.Utilities;
using System.Collections.ObjectModel;
using System.Runtime.InteropServices.Marshalling;
using System.Windows.Input;

namespace RemotePLC.ViewModels.MonitorVM
{
    public class MonitorVM : MyBaseViewModel, IRecipient<MyMessage>
    {
        /// <summary>
        /// The image, colour, text and flag properties from here down are bound by the page. Their
        /// setters pass through the base SetProperty, and their values are written by OnPageLoad,
        /// SetFramesState and the two tab handlers rather than by the view.
        /// </summary>
        private ImageSource _imgSrclogout;
        public ImageSource ImgSrcLogout
        {
            get
            {
                return _imgSrclogout;
            }
            set
            {
                SetProperty(ref _imgSrclogout, value);
            }
        }

        private ImageSource _imgSrcDelete;
        public ImageSource ImgSrcDelete
        {
            get
            {
                return _imgSrcDelete;
            }
            set
            {
                SetProperty(ref _imgSrcDelete, value);
            }
        }

        private ImageSource _imgSrcMonitor;
        public ImageSource ImgSrcMonitor
        {
            get
            {
                return _imgSrcMonitor;
            }
            set
            {
                SetProperty(ref _imgSrcMonitor, value);
            }
        }

        private ImageSource _imgSrcMonitorDisabled;
        public ImageSource ImgSrcMonitorDisabled
        {
            get
            {
                return _imgSrcMonitorDisabled;
            }
            set
            {
                SetProperty(ref _imgSrcMonitorDisabled, value);
            }
        }

        private ImageSource _imgSrcPLC;
        public ImageSource ImgSrcPLC
        {
            get
            {
                return _imgSrcPLC;
            }
            set
            {
                SetProperty(ref _imgSrcPLC, value);
            }
        }

        private ImageSource _imgSrcPLCDisabled;
        public ImageSource ImgSrcPLCDisabled
        {
            get
            {
                return _imgSrcPLCDisabled;
            }
            set
            {
                SetProperty(ref _imgSrcPLCDisabled, value);
            }
        }

        private bool _isVisibleImgMonitorEnabled;
        public bool IsVisibleImgMonitorEnabled
        {
            get { return _isVisibleImgMonitorEnabled; }
            set
            {
                SetProperty(ref _isVisibleImgMonitorEnabled, value);
            }
        }

        private bool _isVisibleImgPLCEnabled;
        public bool IsVisibleImgPLCEnabled
        {
            get { return _isVisibleImgPLCEnabled; }
            set
            {
                SetProperty(ref _isVisibleImgPLCEnabled, value);
            }
        }

        private ImageSource _imgSrcDataView;
        public ImageSource ImgSrcDataView
        {
            get
            {
                return _imgSrcDataView;
            }
            set
            {
                SetProperty(ref _imgSrcDataView, value);
            }
        }

        private ImageSource _imgSrcMqtt;
        public ImageSource ImgSrcMqtt
        {
            get
            {
                return _imgSrcMqtt;
            }
            set
            {
                SetProperty(ref _imgSrcMqtt, value);
            }
        }

        private ImageSource _imgSrcSysMonitor;
        public ImageSource ImgSrcSysMonitor
        {
            get
            {
                return _imgSrcSysMonitor;
            }
            set
            {
                SetProperty(ref _imgSrcSysMonitor, value);
            }
        }
        private ImageSource _imgSrcQRCode;
        public ImageSource ImgSrcQrCode
        {
            get
            {
                return _imgSrcQRCode;
            }
            set
            {
                SetProperty(ref _imgSrcQRCode, value);
            }
        }

        private ImageSource _imgProjectInfo;
        public ImageSource ImgProjectInfo
        {
            get
            {
                return _imgProjectInfo;
            }
            set
            {
                SetProperty(ref _imgProjectInfo, value);
            }
        }

        private ImageSource _imgErrorHistory;
        public ImageSource ImgErrorHistory
        {
            get
            {
                return _imgErrorHistory;
            }
            set
            {
                SetProperty(ref _imgErrorHistory, value);
            }
        }

        /// <summary>
        /// Holds text such as "2 Items", or a single space when no data view list is in use.
        /// GetAllDataCount writes it, and leaves it unset when the account has no DataView list at
        /// all.
        /// </summary>
        private string _countDataItems;
        public string CountDataItems
        {
            get { return _countDataItems; }
            set
            {
                SetProperty(ref _countDataItems, value);
            }
        }
        /// <summary>
        /// Same format as CountDataItems, for code reader lists: "N Items", or a single space for
        /// zero.
        /// </summary>
        private string _countQRItems;
        public string CountQRItems
        {
            get { return _countQRItems; }
            set
            {
                SetProperty(ref _countQRItems, value);
            }
        }
        private Color _lblMonitorTextColor;
        public Color LblMonitorTextColor
        {
            get { return _lblMonitorTextColor; }
            set
            {
                SetProperty(ref _lblMonitorTextColor, value);
            }
        }

        private Color _lblPLCTextColor;
        public Color LblPLCTextColor
        {
            get { return _lblPLCTextColor; }
            set
            {
                SetProperty(ref _lblPLCTextColor, value);
            }
        }
        private Color _lBlALlDeleteTextColor;
        public Color LBlALlDeleteTextColor
        {
            get { return _lBlALlDeleteTextColor; }
            set
            {
                SetProperty(ref _lBlALlDeleteTextColor, value);
            }
        }

        private string _lblQRCode;
        public string LblQRCode
        {
            get { return _lblQRCode; }
            set { SetProperty(ref _lblQRCode, value); }
        }

        private string _lblRemotePLC;
        public string LblRemotePLC
        {
            get { return _lblRemotePLC; }
            set { SetProperty(ref _lblRemotePLC, value); }
        }


        private Color _lblQRTextColor;
        public Color LblQRTextColor
        {
            get { return _lblQRTextColor; }
            set
            {
                SetProperty(ref _lblQRTextColor, value);
            }
        }

        private Color _lblQRCountItemsColor;
        public Color LblQRCountItemsColor
        {
            get { return _lblQRCountItemsColor; }
            set
            {
                SetProperty(ref _lblQRCountItemsColor, value);
            }
        }

        private Color _lblDVColor;
        public Color LblDVColor
        {
            get { return _lblDVColor; }
            set
            {
                SetProperty(ref _lblDVColor, value);
            }
        }

        private Color _lblDVColorLblDVColor;
        /// <summary>
        /// Colour of the data view item-count label. SetFramesState always sets it together with
        /// LblDVColor and to the same value.
        /// </summary>
        public Color LblDVItemsColor
        {
            get { return _lblDVColorLblDVColor; }
            set
            {
                SetProperty(ref _lblDVColorLblDVColor, value);
            }
        }


        private Color _lblMQTTColor;
        public Color LblMQTTColor
        {
            get { return _lblMQTTColor; }
            set
            {
                SetProperty(ref _lblMQTTColor, value);
            }
        }

        private Color _imgMonitorBgColor;
        public Color ImgMonitorBgColor
        {
            get { return _imgMonitorBgColor; }
            set
            {
                SetProperty(ref _imgMonitorBgColor, value);
            }
        }

        private Color _imgPLCBgColor;
        public Color ImgPLCBgColor
        {
            get { return _imgPLCBgColor; }
            set
            {
                SetProperty(ref _imgPLCBgColor, value);
            }
        }

        private Color _lblSystemMonitorColor;
        public Color LblSystemMonitorColor
        {
            get { return _lblSystemMonitorColor; }
            set
            {
                SetProperty(ref _lblSystemMonitorColor, value);
            }
        }

        private Color _lblProjectInfoColor;
        public Color LblProjectInfoColor
        {
            get { return _lblProjectInfoColor; }
            set
            {
                SetProperty(ref _lblProjectInfoColor, value);
            }
        }

        private Color _lblErrorHistoryColor;
        public Color LblErrorHistoryColor
        {
            get { return _lblErrorHistoryColor; }
            set
            {
                SetProperty(ref _lblErrorHistoryColor, value);
            }
        }

        private string _pageTitle;
        public string PageTitle
        {
            get {  return _pageTitle;}
            set {
                SetProperty (ref _pageTitle, value);
            }
        }

        /// <summary>
        /// Each tab icon has a white flag and a black flag, set as a pair so the page shows one
        /// tint. The highlighted tab gets white, and so does the other tab in the dark theme; in
        /// the light theme the other tab gets black.
        /// </summary>
        private bool _imgMonitorWhiteColor;
        public bool ImgMonitorWhiteColor
        {
            get { return _imgMonitorWhiteColor; }
            set
            {
                SetProperty(ref _imgMonitorWhiteColor, value);
            }
        }

        private bool _imgMonitorBlackColor;
        public bool ImgMonitorBlackColor
        {
            get { return _imgMonitorBlackColor; }
            set
            {
                SetProperty(ref _imgMonitorBlackColor, value);
            }
        }

        private bool _imgPLCWhiteColor;
        public bool ImgPLCWhiteColor
        {
            get { return _imgPLCWhiteColor; }
            set
            {
                SetProperty(ref _imgPLCWhiteColor, value);
            }
        }
        private bool _imgPLCBlackColor;
        public bool ImgPLCBlackColor
        {
            get { return _imgPLCBlackColor; }
            set
            {
                SetProperty(ref _imgPLCBlackColor, value);
            }
        }

        /// <summary>
        /// Each tile has an Enable and a Disable visibility flag. SetFramesState sets one flag of
        /// each pair to true and does not reset the other one.
        /// </summary>
        private bool _isVisibleDisableErrorHistory;
        public bool IsVisibleDisableErrorHistory
        {
            get { return _isVisibleDisableErrorHistory; }
            set
            {
                SetProperty(ref _isVisibleDisableErrorHistory, value);
            }
        }

        private bool _isVisibleEnableErrorHistory;
        public bool IsVisibleEnableErrorHistory
        {
            get { return _isVisibleEnableErrorHistory; }
            set
            {
                SetProperty(ref _isVisibleEnableErrorHistory, value);
            }
        }
        
        private bool _isVisibleDisableProjectInfo;
        public bool IsVisibleDisableProjectInfo
        {
            get { return _isVisibleDisableProjectInfo; }
            set
            {
                SetProperty(ref _isVisibleDisableProjectInfo, value);
            }
        }
        
        private bool _isVisibleEnableProjectInfo;
        public bool IsVisibleEnableProjectInfo
        {
            get { return _isVisibleEnableProjectInfo; }
            set
            {
                SetProperty(ref _isVisibleEnableProjectInfo, value);
            }
        }

        private bool _isVisibleEnableSysMonitor;
        public bool IsVisibleEnableSysMonitor
        {
            get { return _isVisibleEnableSysMonitor; }
            set
            {
                SetProperty(ref _isVisibleEnableSysMonitor, value);
            }
        }

        private bool _isVisibleDisableSysMonitor;
        public bool IsVisibleDisableSysMonitor
        {
            get { return _isVisibleDisableSysMonitor; }
            set
            {
                SetProperty(ref _isVisibleDisableSysMonitor, value);
            }
        }

        private bool _isVisibleDisableCodeReader;
        public bool IsVisibleDisableCodeReader
        {
            get { return _isVisibleDisableCodeReader; }
            set
            {
                SetProperty(ref _isVisibleDisableCodeReader, value);
            }
        }

        private bool _isVisibleEnableCodeReader;
        public bool IsVisibleEnableCodeReader
        {
            get { return _isVisibleEnableCodeReader; }
            set
            {
                SetProperty(ref _isVisibleEnableCodeReader, value);
            }
        }

        private bool _isVisibleDisableDataView;
        public bool IsVisibleDisableDataView
        {
            get { return _isVisibleDisableDataView; }
            set
            {
                SetProperty(ref _isVisibleDisableDataView, value);
            }
        }

        private bool _isVisibleEnableDataView;
        public bool IsVisibleEnableDataView
        {
            get { return _isVisibleEnableDataView; }
            set
            {
                SetProperty(ref _isVisibleEnableDataView, value);
            }
        }

        /// <summary>
        /// The highlighted tab's label gets its Bold flag, and the other tab gets its Standard
        /// flag. OnPageLoad and the tab handlers always set all four of these flags together.
        /// </summary>
        private bool _lblMonitorBold;
        public bool LblMonitorBold
        {
            get { return _lblMonitorBold; }
            set
            {
                SetProperty(ref _lblMonitorBold, value);
            }
        }

        private bool _lblMonitorStandard;
        public bool LblMonitorStandard
        {
            get { return _lblMonitorStandard; }
            set
            {
                SetProperty(ref _lblMonitorStandard, value);
            }
        }

        private bool _lblPLCBold;
        public bool LblPLCBold
        {
            get { return _lblPLCBold; }
            set
            {
                SetProperty(ref _lblPLCBold, value);
            }
        }

        private bool _lblPLCStandard;
        public bool LblPLCStandard
        {
            get { return _lblPLCStandard; }
            set
            {
                SetProperty(ref _lblPLCStandard, value);
            }
        }

        private string _lblActivityIndicator;
        public string LblActivityIndicator
        {
            get { return _lblActivityIndicator; }
            set
            {
                SetProperty(ref _lblActivityIndicator, value);
            }
        }
       
        /// <summary>
        /// Counts of data view and code reader lists whose UseThisList is true, set in
        /// GetAllDataCount. Zero marks the tile disabled in SetFramesState and makes its tap show a
        /// toast.
        /// </summary>
        private int nDataViewItemCount = 0;
        private int nQRItemCount = 0;
        /// <summary>
        /// Status values copied from the account settings. SetFramesState enables a tile only when
        /// the value is above zero, while the tap handlers show the toast only when it equals zero.
        /// </summary>
        private int ProjectButtonStatus = 0;
        private int ErrorHistoryButtonStatus = 0;
        private int SystemMonitorButtonStatus = 0;
        /// <summary>
        /// Number of entries returned by ListData.GetMQTTList, assigned in GetAllDataCount.
        /// </summary>
        private int nMQTTCount = 0;
        /// <summary>
        /// Counts OnPageLoad runs since the last OnNavigatedFrom. OnNavigatedTo reloads the recent
        /// list only when this is zero, so the two paths do not both rebuild it on one visit.
        /// </summary>
        private int nRecentlyExecuteCount = 0;
        /// <summary>
        /// Newest recent row seen by the last rebuild, taken across all accounts.
        /// ShowRecentlyFrames compares its ID with the current newest row to decide whether a
        /// rebuild is needed.
        /// </summary>
        private Recently Lastrecently = null;

        /// <summary>
        /// The Monitor and PLC stacks are toggled as a pair. The constructor shows Monitor, and
        /// each tab handler turns one stack on and the other off.
        /// </summary>
        private bool _isVisibleMonitorStack;
        public bool IsVisibleMonitorStack
        {
            get
            {
                return _isVisibleMonitorStack;
            }
            set
            {
                SetProperty(ref _isVisibleMonitorStack, value);
            }
        }

        private bool _isVisiblePLCStack;
        public bool IsVisiblePLCStack
        {
            get
            {
                return _isVisiblePLCStack;
            }
            set
            {
                SetProperty(ref _isVisiblePLCStack, value);
            }
        }

        private double _loginProgress;
        public double LoginProgress
        {
            get => _loginProgress;
            set
            {
                SetProperty(ref _loginProgress, value);
            }
        }

        /// <summary>
        /// Shown once a rebuild finds any recent rows, and hidden again after the delete-all
        /// confirmation.
        /// </summary>
        private bool _imgBtnDeleteVisible;
        public bool ImgBtnDeleteVisible
        {
            get => _imgBtnDeleteVisible;
            set
            {
                SetProperty(ref _imgBtnDeleteVisible, value);
            }
        }

        /// <summary>
        /// Together with IsRefreshingIndicator, shown while the system monitor data is fetched;
        /// during that time IsVisibleMonitorPage is false.
        /// </summary>
        private bool _isVisibleStackProgress;
        public bool IsVisibleStackProgress
        {
            get => _isVisibleStackProgress;
            set
            {
                SetProperty(ref _isVisibleStackProgress, value);
            }
        }

        private bool _isRefreshingIndicator;
        public bool IsRefreshingIndicator
        {
            get => _isRefreshingIndicator;
            set
            {
                SetProperty(ref _isRefreshingIndicator, value);
            }
        }

        /// <summary>
        /// Recent items for the current account, newest first. Null until the first rebuild and
        /// again after delete-all.
        /// </summary>
        private ObservableCollection<RecentlyMonitor> _RecentlyFrames;

        /// <summary>
        /// Unlike the other properties, the setter here raises change notification on every
        /// assignment, including null and a fresh collection.
        /// </summary>
        public ObservableCollection<RecentlyMonitor> RecentlyFrames
        {
            get => _RecentlyFrames;
            set
            {
                _RecentlyFrames = value;
                OnPropertyChanged(nameof(RecentlyFrames));
            }
        }

        /// <summary>
        /// Acts as a one-shot trigger: choosing an item opens it, then the selection is cleared so
        /// the same item can be chosen again.
        /// </summary>
        private RecentlyMonitor _recentSelected;
        public RecentlyMonitor RecentFrameSelected
        {
            get => _recentSelected;
            set
            {
                _recentSelected = value;
                if (_recentSelected == null) return;
                OnRecentFrameSelected(_recentSelected);
                // This nested set stores null and returns at the null check above, so it does not
                // recurse further; the next line then notifies the view of the cleared selection.
                RecentFrameSelected = null;
                OnPropertyChanged(nameof(RecentFrameSelected));
            }
        }

        private bool _isVisibleMonitorPage;
        public bool IsVisibleMonitorPage
        {
            get => _isVisibleMonitorPage;
            set
            {
                SetProperty(ref _isVisibleMonitorPage, value);
            }
        }

        /// <summary>
        /// Order matters here. LoadPLCData must fill the counts before OnPageLoad, because
        /// OnPageLoad calls SetFramesState. IsVisibleMonitorStack must also be true before
        /// OnPageLoad, so that the Monitor branch is chosen.
        /// </summary>
        public MonitorVM(CommPopupVM commpopupvm) :base(commpopupvm)
        {
            try
            {
                // LoadPLCData is async void, but its success path contains no await. It therefore
                // finishes before the next line runs; only its failure path can yield at the BLE
                // disconnect.
                LoadPLCData();
                PageTitle = "Monitor";
                LblActivityIndicator = AppResource.MessageID_79;
                IsVisibleMonitorPage = true;
                IsVisibleMonitorStack = true;
                IsVisiblePLCStack = false;
                // AppTheme is the base view model's current theme; OnPageLoad receives it as its
                // parameter.
                OnPageLoad(AppTheme);

            }
            catch (Exception ex)
            {
                ErrorLogging.LogError("MonitorVM::MonitorVM failed. " + ex.Message);
            }
        }


        /// <summary>
        /// On failure, clears the PLC's data, logs out, disconnects the device in BLE mode and
        /// returns to StartMenu. On success, shows a toast, stores the BLE device in preferences
        /// when in BLE mode, and starts pinging the PLC.
        /// </summary>
        private async void LoadPLCData()
        {
            try
            {
                GetAllDataCount();
                SetFramesState();
            }
            catch (Exception ex)
            {
                ErrorLogging.LogError("MonitorVM::LoadPLCData Failed. " + ex.Message);
                // GetAllDataCount and SetFramesState catch their own exceptions, so this path runs
                // only for a failure that escapes them.
                ClickPLC.SelectedPLC.ClearPLCData();
                ClickPLC.OnLogout();

                if (Constant.APPMODE == Constant.AppMode.ModeBLE)
                {
                    await ClickPLC.SelectedPLC.objBLESPPAdapter.DisconnectAsync(ClickPLC.SelectedPLC.BLEDevice);
                }
                // Navigation is queued on the main thread, four levels up to StartMenu; the method
                // returns without waiting for it.
                MainThread.BeginInvokeOnMainThread(async () =>
                {
                    await Shell.Current.GoToAsync("../../../../StartMenu");
                });
                return;
            }
            HelperFunc.ShowToast(AppResource.MessageID_17);

            IsVisibleMonitorPage = true;
            if(Constant.APPMODE == Constant.AppMode.ModeBLE)
            {
                AddBLEMACToPreference();
            }
            // Ping starts only on the success path, after the BLE entry is stored.
            ClickPLC.SelectedPLC.BeginPing();
            
        }

        /// <summary>
        /// Keeps the paired BLE devices in one preference string of "MAC=Name@" entries. For
        /// example, with "M1=P1@" stored and a new device M2 named P2, the stored value becomes
        /// "M1=P1@M2=P2@". Any exception is swallowed.
        /// </summary>
        private void AddBLEMACToPreference()
        {
            try
            {
                string PairedDevicesString = "";
                if (Preferences.ContainsKey("BLEPairedMACs"))
                {
                    PairedDevicesString = Preferences.Get("BLEPairedMACs", "");
                }
                // The test is a plain substring search over the whole stored string, so a MAC
                // string already present anywhere prevents the append.
                if (PairedDevicesString.Contains(ClickPLC.SelectedPLC.BLEMACString) == false)
                {
                    PairedDevicesString += ClickPLC.SelectedPLC.BLEMACString + "=";
                    PairedDevicesString += ClickPLC.SelectedPLC.Name + "@";
                    Preferences.Set("BLEPairedMACs", PairedDevicesString);
                }
            }
            catch
            {

            }
        }

        /// <summary>
        /// Finds the account entry in the PLC's settings JSON and fills the counts, the count texts
        /// and the three status values from it. With no settings JSON it returns and leaves every
        /// value as it was.
        /// </summary>
        private void GetAllDataCount()
        {
            try
            {
                if (ClickPLC.SelectedPLC.remotePLCSettingJson == null) return;
                // The stored account name is lower-cased before the comparison, so a match needs
                // SelectedPLC.AccountName to equal that lower-cased form exactly.
                RemotePLCJsonData objRemotePLC = ClickPLC.SelectedPLC.remotePLCSettingJson.AccountsInfo.Find(x => x.AccountName.ToLower() == ClickPLC.SelectedPLC.AccountName);
                if (objRemotePLC != null)
                {
                    // The MQTT count is read only when the account is found.
                    List<MQTTList> mqttList = ListData.GetMQTTList();
                    nMQTTCount = mqttList.Count;
                    if (objRemotePLC.RemotePLCSettingItems.DataView != null)
                    {
                        // Example: three DataView entries, two with UseThisList set, give
                        // nDataViewItemCount 2 and the text "2 Items".
                        List<DataViewItem> listNotEmpty = objRemotePLC.RemotePLCSettingItems.DataView.FindAll(x => x.UseThisList);
                        nDataViewItemCount = listNotEmpty.Count;
                        if (nDataViewItemCount > 0)
                        {
                            CountDataItems = nDataViewItemCount.ToString() + " Items";
                        }
                        else
                        {
                            CountDataItems = " ";
                        }
                    }
                    if (objRemotePLC.RemotePLCSettingItems.QRCodeReader != null)
                    {
                        List<QRCodeReaderItem> listnotEmpty = objRemotePLC.RemotePLCSettingItems.QRCodeReader.FindAll(x => x.UseThisList);
                        if (listnotEmpty != null)
                        {
                            nQRItemCount = listnotEmpty.Count;
                            if (nQRItemCount > 0)
                            {
                                CountQRItems = nQRItemCount.ToString() + " Items";
                            }
                            else
                            {
                                CountQRItems = " ";
                            }
                        }
                    }

                    // These three values feed both SetFramesState and the tap handlers for system
                    // monitor, error history and project information.
                    ProjectButtonStatus = objRemotePLC.RemotePLCSettingItems.ProjectInformation;
                    ErrorHistoryButtonStatus = objRemotePLC.RemotePLCSettingItems.ErrorHistory;
                    SystemMonitorButtonStatus = objRemotePLC.RemotePLCSettingItems.SystemMonitor;
                }
                else
                {
                    // This throw lands in this method's own catch, which logs it. The caller
                    // carries on with the counts unchanged, which are zero on first load.
                    throw new Exception("Account Name Invalid.");
                }
            }
            catch (Exception ex)
            {
                ErrorLogging.LogError("MonitorVM::GetAllDataCount failed " + ex.Message);
            }

        }

        /// <summary>
        /// Reapplies everything that depends on the theme: the tile states, the fixed images, the
        /// tab highlight colours and a forced rebuild of the recent list. It runs from the
        /// constructor and whenever the base calls it with a new theme.
        /// </summary>
        public override void OnPageLoad(AppTheme oSAppTheme)
        {
            try
            {
                base.OnPageLoad(oSAppTheme);

                // SetFramesState runs again here because its enabled label colours and the
                // error-history and project-info images depend on the theme.
                SetFramesState();

                LblRemotePLC = $"Remote PLC {Environment.NewLine} Monitor";
                LblQRCode = $"Code\nReader";
                ImgSrcLogout = ImageSource.FromFile("logout_fill0_wght400_grad0_opsz.png");
                ImgSrcDelete = ImageSource.FromFile("delete_fill0_wght400_grad0_opsz.png");
                ImgSrcMonitor = ImageSource.FromFile("monitor.png");
                ImgSrcMonitorDisabled = ImageSource.FromFile("monitor.png");
                ImgSrcPLC = ImageSource.FromFile("plc.png");
                ImgSrcPLCDisabled = ImageSource.FromFile("plc.png");
                // Colour of the delete-all label, chosen for the dark or light theme.
                LBlALlDeleteTextColor = oSAppTheme == AppTheme.Dark ? ColorCodes.DarkImgBtn : ColorCodes.LightLblSelectedColor;

                // The branch follows the current tab. The active tab gets a white icon, the
                // selection background and bold text. The other tab gets a transparent background,
                // standard text, and white in the dark theme or black in the light theme.
                if (IsVisibleMonitorStack)
                {
                    if (oSAppTheme == AppTheme.Dark)
                    {
                        ImgPLCWhiteColor = true;
                        ImgPLCBlackColor = false;
                        LblPLCTextColor = ColorCodes.WhiteColor;

                    }
                    else
                    {
                        ImgPLCWhiteColor = false;
                        ImgPLCBlackColor = true;
                        LblPLCTextColor = ColorCodes.BlackColor;
                    }
                    ImgMonitorBlackColor = false;
                    ImgMonitorWhiteColor = true;
                    ImgMonitorBgColor = oSAppTheme == AppTheme.Dark ? ColorCodes.DarkGridSelectColor : ColorCodes.LightGridSelectColor;
                    ImgPLCBgColor = ColorCodes.TransparentColor;
                    LblMonitorTextColor = ColorCodes.WhiteColor;
                    LblMonitorBold = true;
                    LblPLCStandard = true;
                    LblPLCBold = false;
                    LblMonitorStandard = false;
                }
                else
                {
                    if (oSAppTheme == AppTheme.Dark)
                    {
                        ImgMonitorWhiteColor = true;
                        ImgMonitorBlackColor = false;
                        LblMonitorTextColor = ColorCodes.WhiteColor;
                    }
                    else
                    {
                        ImgMonitorWhiteColor = false;
                        ImgMonitorBlackColor = true;
                        LblMonitorTextColor = ColorCodes.BlackColor;
                    }
                    ImgPLCWhiteColor = true;
                    LblPLCTextColor = ColorCodes.WhiteColor;
                    ImgPLCBlackColor = false;
                    ImgPLCBgColor = oSAppTheme == AppTheme.Dark ? ColorCodes.DarkGridSelectColor : ColorCodes.LightGridSelectColor;
                    ImgMonitorBgColor = ColorCodes.TransparentColor;
                    LblPLCBold = true;
                    LblMonitorStandard = true;
                    LblPLCStandard = false;
                    LblMonitorBold = false;
                }

                // Passing true forces a rebuild even when the newest recent row has not changed,
                // so the new theme reaches the list.
                ShowRecentlyFrames(true);
                // Raising the counter above zero makes the following OnNavigatedTo skip its own
                // reload.
                nRecentlyExecuteCount++;
            }
            catch (Exception ex)
            {
                ErrorLogging.LogError("MonitorVM::OnPageLoad failed. " + ex.Message);
            }

        }

        /// <summary>
        /// Reads every recent row from the PLC database, sorted newest first, and rebuilds
        /// RecentlyFrames with the rows for the current account. It is async void, so callers
        /// continue before the list arrives, and failures only get logged.
        /// </summary>
        private async void ShowRecentlyFrames(bool bIsThemechanged)
        {
            try
            {
                List<Recently> objRecentList = await ClickPLC.SelectedPLC.DB.GetAllRecentlyAsync();
                // Sorting is by _Timestamp descending, so the first element is the newest row
                // across all accounts.
                var sortedRecent = objRecentList.OrderByDescending(recent => recent._Timestamp);
                // A rebuild happens when there is no list yet, when the theme changed, when no
                // newest row has been recorded, or when the newest row's ID differs from
                // Lastrecently. Otherwise the current list stays.
                if (RecentlyFrames == null || bIsThemechanged || Lastrecently == null || (Lastrecently.ID != sortedRecent.FirstOrDefault().ID))
                {
                    if (objRecentList.Count > 0)
                    {
                        ImgBtnDeleteVisible = true;
                        Lastrecently = sortedRecent.FirstOrDefault();
                        // The view first gets an empty collection. The filled collection below
                        // then replaces it in one assignment, rather than being filled item by
                        // item while bound.
                        RecentlyFrames = new ObservableCollection<RecentlyMonitor>();

                        ObservableCollection<RecentlyMonitor> oRecentlyFrames = new ObservableCollection<RecentlyMonitor>();

                        RecentlyMonitor objMonitorRecently = null;
                        foreach (Recently selected in sortedRecent)
                        {
                            // Rows for other accounts are skipped. If none match, the list ends up
                            // empty while the delete button is still shown.
                            if (selected.AccountName == ClickPLC.SelectedPLC.AccountName)
                            {
                                objMonitorRecently = new RecentlyMonitor();
                                switch (selected.RecentModule)
                                {
                                    // These strings must match the module text stored by
                                    // AddToRecently.
                                    case "Remote PLC \n Monitor":
                                        objMonitorRecently.ImgRecently = ImageSource.FromFile("list_alt_fill0_wght400_grad0_opsz.png");
                                        break;
                                    case "Code\nReader":
                                        objMonitorRecently.ImgRecently = ImageSource.FromFile("qr_code_scanner_fill0_wght400_grad0_opsz.png");
                                        break;
                                    default:
                                        break;
                                }
                                objMonitorRecently.RecentModule = selected.RecentModule;
                                objMonitorRecently.RecentItem = selected.RecentItem;
                                oRecentlyFrames.Add(objMonitorRecently);
                            }
                        }
                        // Only modules matched in the switch get an icon; any other module text
                        // still adds an item, with no image.
                        RecentlyFrames = oRecentlyFrames;
                    }
                }

            }
            catch (Exception ex)
            {
                ErrorLogging.LogError("MonitorVM::ShowRecentlyFrames failed. " + ex.Message);
            }

        }

        /// <summary>
        /// Each read of a command property builds a new Command around the handler.
        /// </summary>
        public ICommand CmdDataViewFrame
        {
            get { return new Command(CmdDataViewFrameClicked); }
        }

        /// <summary>
        /// Zero lists in use shows a toast. One list jumps straight to its view and records it as a
        /// recent item. More than one opens the list page so the user can choose.
        /// </summary>
        private async void CmdDataViewFrameClicked()
        {
            if (nDataViewItemCount == 0)
            {
                HelperFunc.ShowToast(AppResource.MessageID_31);
            }
            else if (nDataViewItemCount == 1)
            {
                // Repeats the account lookup from GetAllDataCount. A count of one means a matching
                // account with a DataView list was found there.
                RemotePLCJsonData objRemotePLC = ClickPLC.SelectedPLC.remotePLCSettingJson.AccountsInfo.Find(x => x.AccountName.ToLower() == ClickPLC.SelectedPLC.AccountName);
                ParametertoSend param = new ParametertoSend();
                DataViewItem objDataViewItemNotEmpty = objRemotePLC.RemotePLCSettingItems.DataView.Where(x => x.UseThisList).FirstOrDefault();
                param.Selectedengine = objDataViewItemNotEmpty.ListName;
                Dictionary<string, object> paramters = new Dictionary<string, object>()
                {
                    {"selectedEngine", param.Selectedengine},
                };

                await OnPageJump("DataView_View", paramters);
                // The module text recorded here must match the case in ShowRecentlyFrames and the
                // check in OnRecentFrameSelected. Otherwise the recent item shows no icon and does
                // nothing when chosen.
                ClickPLC.SelectedPLC.DB.AddToRecently("Remote PLC \n Monitor", param.Selectedengine);
            }
            else
            {
                await OnPageJump("DataView_ListPage", null);
            }

        }

        public ICommand CmdSysMonitorFrame
        {
            get { return new Command(CmdSysMonitorFrameClicked); }
        }

        /// <summary>
        /// A status of zero shows a toast. Otherwise the method shows the progress indicator, hides
        /// the page, fetches module information and opens SystemMonitor only if the fetch succeeds.
        /// The page is then restored, and a failure toast follows.
        /// </summary>
        private async void CmdSysMonitorFrameClicked()
        {
            if (SystemMonitorButtonStatus == 0)
            {
                HelperFunc.ShowToast(AppResource.MessageID_31);
            }
            else
            {
                IsVisibleStackProgress = true;
                IsRefreshingIndicator = true;
                IsVisibleMonitorPage = false;
                // The 20 ms delay yields to the UI loop so the indicator changes can render before
                // the fetch starts.
                await Task.Delay(20);
                bool bsuccess = await ClickPLC.SelectedPLC.GetModuleInformation();
                if (bsuccess)
                {
                    await OnPageJump("SystemMonitor", null);
                }
                // This line is reached after the SystemMonitor navigation completes or after a
                // failed fetch. In both cases the indicator is cleared and the page shown again.
                await Task.Delay(20);
                IsVisibleStackProgress = false;
                IsRefreshingIndicator = false;
                IsVisibleMonitorPage = true;
                if (!bsuccess)
                {
                    HelperFunc.ShowToast(AppResource.MessageID_78);
                }
            }

        }

        public ICommand CmdQR_MainFrame
        {
            get { return new Command(CmdQR_MainFrameClicked); }
        }

        private async void CmdQR_MainFrameClicked()
        {
            try
            {
                // With code reader lists in use, the code reader opens. The empty case gives a
                // toast.
                if (nQRItemCount == 0)
                {
                    HelperFunc.ShowToast(AppResource.MessageID_31);
                }
                else
                {
                    await OnPageJump("QR_Main");
                }
            }
            catch (Exception ex)
            {
                ErrorLogging.LogError("MonitorVM::CmdQR_MainFrameClicked failed. " + ex.Message);
            }
        }

        public ICommand OnNavigatedToCommand
        {
            get { return new Command(OnNavigatedTo); }
        }

        /// <summary>
        /// Reloads recents without forcing a rebuild, but only when no OnPageLoad has run since the
        /// last OnNavigatedFrom. The reload then happens only if the newest row changed.
        /// </summary>
        public override void OnNavigatedTo()
        {
            try
            {
                base.OnNavigatedTo();
                if (nRecentlyExecuteCount == 0)
                {
                    ShowRecentlyFrames(false);
                }
            }
            catch (Exception ex)
            {
                ErrorLogging.LogError("MonitorVM::OnNavigatedTo failed. " + ex.Message);
            }
        }

        public ICommand OnNavigatedFromCommand
        {
            get { return new Command(OnNavigatedFrom); }
        }

        /// <summary>
        /// Resetting the counter makes the next OnNavigatedTo check recents again, for example
        /// after a page opened from here added a recent item.
        /// </summary>
        public override void OnNavigatedFrom()
        {
            try
            {
                base.OnNavigatedFrom();
                nRecentlyExecuteCount = 0;
            }
            catch (Exception ex)
            {
                ErrorLogging.LogError("MonitorVM::OnNavigatedFrom failed. " + ex.Message);

            }
        }



        public ICommand CmdLogOutFrame
        {
            get { return new Command(BackTapped); }
        }

        /// <summary>
        /// After a Yes on the logout question, closes any reconnect dialog, queues navigation to
        /// StartMenu and logs out. A No clears the navigating flag and returns.
        /// </summary>
        public override async void BackTapped()
        {
            // When SetNavigating(true) returns false, the tap is ignored; this keeps a second tap
            // from opening another confirmation.
            if (!SetNavigating(true))
                return;
            try
            {
                var Confirm = await Application.Current.MainPage.DisplayAlert("", AppResource.MessageID_18, "Yes", "No");
                if (Confirm != true)
                {
                    SetNavigating (false);
                    return;
                }
                // Sends a message asking any open reconnect dialog to close before the page is
                // left.
                if (ClickPLC.SelectedPLC.IsAlertVisible == true)
                {
                    WeakReferenceMessenger.Default.Send(new MyMessage("CloseReconnectDialogForcefully"));

                }
                MainThread.BeginInvokeOnMainThread(async () =>
                {
                    await Shell.Current.GoToAsync("../../../../StartMenu");
                });
                // The logout runs right after the navigation is queued, without waiting for the
                // navigation to finish.
                ClickPLC.OnLogout();
            }
            catch (Exception ex)
            {
                ErrorLogging.LogError("MonitorVM::CmdLogOutFrameClicked failed. " + ex.Message);
            }
        }

        public ICommand RefreshBtnTapped
        {
            get { return new Command(RefreshBtnCmnd); }
        }

        /// <summary>
        /// Only shows an information alert. The navigating flag guards against a second alert.
        /// </summary>
        private async void RefreshBtnCmnd()
        {
            if (!SetNavigating(true)) 
                return;

            try
            {
                await Application.Current.MainPage.DisplayAlert("", AppResource.MessageID_21, AppResource.MessageID_66);
            }
            catch (Exception ex)
            {
                ErrorLogging.LogError("MonitorVM::RefreshBtnCmnd failed. " + ex.Message);
            }
            // This line sits outside the try, so the navigating flag is cleared even when the
            // alert throws.
            SetNavigating(false);
        }

       

        public ICommand CmdPLCFrame
        {
            get { return new Command(CmdPLCTapped); }
        }

        /// <summary>
        /// Switches to the PLC tab, acting only when that tab is not already shown. It is the
        /// mirror of CmdMonitorTapped and of the PLC branch in OnPageLoad.
        /// </summary>
        private void CmdPLCTapped()
        {
            try
            {
                if (IsVisiblePLCStack == false)
                {
                    // In the dark theme only the white flag is set. The black flag keeps its
                    // earlier value, which OnPageLoad set to false for the dark theme.
                    if (AppTheme == AppTheme.Dark)
                    {
                        ImgMonitorWhiteColor = true;
                    }
                    else
                    {
                        ImgMonitorBlackColor = true;
                        ImgMonitorWhiteColor = false;
                    }
                    
                    ImgPLCBlackColor = false;
                    ImgPLCWhiteColor = true;
                    PageTitle = "PLC";

                    IsVisibleMonitorStack = false;
                    ImgPLCBgColor = AppTheme == AppTheme.Light ? ColorCodes.LightGridSelectColor : ColorCodes.DarkGridSelectColor;
                    ImgMonitorBgColor = ColorCodes.TransparentColor;
                    LblMonitorTextColor = AppTheme == AppTheme.Light ? ColorCodes.BlackColor : ColorCodes.WhiteColor;
                    LblPLCTextColor = ColorCodes.WhiteColor;
                    IsVisiblePLCStack = true;

                    LblPLCBold = true;
                    LblMonitorStandard = true;
                    LblPLCStandard = false;
                    LblMonitorBold = false;
                }

            }
            catch (Exception ex)
            {
                ErrorLogging.LogError("MonitorVM::CmdPLCTapped failed. " + ex.Message);
            }
        }



        public ICommand CmdMonitorFrame
        {
            get { return new Command(CmdMonitorTapped); }
        }

        /// <summary>
        /// Switches to the Monitor tab, acting only when it is not already shown. It sets the same
        /// values as the Monitor branch of OnPageLoad.
        /// </summary>
        private void CmdMonitorTapped()
        {
            try
            {
                if (IsVisibleMonitorStack == false)
                {
                    if (AppTheme == AppTheme.Dark)
                    {
                        ImgPLCWhiteColor = true;
                    }
                    else
                    {
                        ImgPLCBlackColor = true;
                        ImgPLCWhiteColor = false;
                    }

                    ImgMonitorBlackColor = false;
                    ImgMonitorWhiteColor = true;
                    PageTitle = "Monitor";
                    LblMonitorTextColor = ColorCodes.WhiteColor;

                    ImgPLCBgColor = ColorCodes.TransparentColor;
                    ImgMonitorBgColor = AppTheme == AppTheme.Light ? ColorCodes.LightGridSelectColor : ColorCodes.DarkGridSelectColor;
                    LblPLCTextColor = AppTheme == AppTheme.Light ? ColorCodes.BlackColor : ColorCodes.WhiteColor;

                    IsVisibleMonitorStack = true;
                    IsVisiblePLCStack = false;

                    LblMonitorBold = true;
                    LblPLCStandard = true;
                    LblPLCBold = false;
                    LblMonitorStandard = false;
                }

            }
            catch (Exception ex)
            {
                ErrorLogging.LogError("MonitorVM::CmdMonitorTapped failed. " + ex.Message);
            }
        }

        /// <summary>
        /// Ignored while a navigation is in progress. After a Yes it deletes the stored recent
        /// rows, hides the delete button and clears the list.
        /// </summary>
        private async void CmdDeleteTapped()
        {
            if (IsNavigating)
                return;

            try
            {
                var Confirm = await Application.Current.MainPage.DisplayAlert("", AppResource.MessageID_9, "Yes", "No");
                if (Confirm == true)
                {
                    await ClickPLC.SelectedPLC.DB.DeleteAllRecentlyAsync();
                    ImgBtnDeleteVisible = false;
                    // Setting null lets the next ShowRecentlyFrames call rebuild, because its
                    // first condition then holds.
                    RecentlyFrames = null;
                }
            }
            catch(Exception ex)
            {
                ErrorLogging.LogError("MonitorVM::CmdDeleteTapped failed. " + ex.Message);
            }
        }

        public ICommand CmdDeleteAllRecently
        {
            get { return new Command(CmdDeleteTapped); }
        }

        public ICommand ImgBtnErrorHistory
        {
            get => new Command(ImgBtnErrorHistoryTapped);
        }

        /// <summary>
        /// Opens error history unless its status is zero, in which case a toast is shown instead.
        /// </summary>
        private async void ImgBtnErrorHistoryTapped()
        {
            if (ErrorHistoryButtonStatus == 0)
            {
                HelperFunc.ShowToast(AppResource.MessageID_31);
            }
            else
            {
                await OnPageJump("ErrorHistory", null);
            }

            
        }

        public ICommand ImgBtnProjectInfo
        {
            get => new Command(ImgBtnProjectInfoTapped);
        }

        /// <summary>
        /// Opens project information unless its status is zero, in which case a toast is shown
        /// instead.
        /// </summary>
        private async void ImgBtnProjectInfoTapped()
        {
            if (ProjectButtonStatus == 0)
            {
                HelperFunc.ShowToast(AppResource.MessageID_31);
            }
            else
            {
                await OnPageJump("ProjectInformation", null);
            }
        }

        /// <summary>
        /// Passes the stored item under the parameter key that each target page reads:
        /// "selectedEngine" for the data view, "QRRecently" for the code reader. Any other module
        /// text does nothing.
        /// </summary>
        private async void OnRecentFrameSelected(RecentlyMonitor recentSelected)
        {
            try
            {
                Dictionary<string, object> paramters = null;
                string sToRetrieveItem = recentSelected.RecentItem;

                // Data view recents open their view; code reader recents open the code reader
                // with their list.
                if (recentSelected.RecentModule == "Remote PLC \n Monitor")
                {
                    paramters = new Dictionary<string, object>()
                    {
                        {"selectedEngine", sToRetrieveItem}
                    };
                    await OnPageJump("DataView_View", paramters);
                }
                else if (recentSelected.RecentModule == "Code\nReader")
                {
                    paramters = new Dictionary<string, object>()
                    {
                        {"QRRecently", sToRetrieveItem}
                    };
                    await OnPageJump("QR_Main", paramters);
                }


            }
            catch (Exception ex)
            {
                ErrorLogging.LogError("MonitorVM::OnRecentFrameSelected failed. " + ex.Message);
            }


        }


        /// <summary>
        /// Sets the image, label colours and one visibility flag for each of five tiles from the
        /// counts and statuses. Enabled label colours follow the theme, and disabled tiles use
        /// DisabledValueColor.
        /// </summary>
        private void SetFramesState()
        {
            try
            {
                // A count of zero selects the disabled image and colours. For example,
                // nDataViewItemCount 0 gives the disabled data view image and DisabledValueColor
                // on both labels.
                if (nDataViewItemCount == 0)
                {
                    IsVisibleDisableDataView = true;
                    ImgSrcDataView = ImageSource.FromFile("remoteplcmonitor96_disable.png");

                    LblDVColor = ColorCodes.DisabledValueColor;
                    LblDVItemsColor = ColorCodes.DisabledValueColor;

                }
                else
                {
                    IsVisibleEnableDataView = true;
                    ImgSrcDataView = ImageSource.FromFile("list_alt_fill0_wght400_grad0_opsz.png");

                    LblDVColor = AppTheme == AppTheme.Dark ? ColorCodes.SmokeColor : ColorCodes.BlackColor;
                    LblDVItemsColor = AppTheme == AppTheme.Dark ? ColorCodes.SmokeColor : ColorCodes.BlackColor;
                }

                //QR
                if (nQRItemCount == 0)
                {
                    IsVisibleDisableCodeReader = true;
                    ImgSrcQrCode = ImageSource.FromFile("codereader96_disable.png");

                    LblQRTextColor = ColorCodes.DisabledValueColor;
                    LblQRCountItemsColor = ColorCodes.DisabledValueColor;

                }
                else
                {
                    IsVisibleEnableCodeReader = true;
                    ImgSrcQrCode = ImageSource.FromFile("qr_code_scanner_fill0_wght400_grad0_opsz.png");
                    LblQRTextColor = AppTheme == AppTheme.Dark ? ColorCodes.SmokeColor : ColorCodes.BlackColor;
                    LblQRCountItemsColor = AppTheme == AppTheme.Dark ? ColorCodes.SmokeColor : ColorCodes.BlackColor;
                }


                // The three status tiles are enabled only for values above zero, so zero or a
                // negative value shows them disabled.
                if (SystemMonitorButtonStatus > 0)
                {
                    IsVisibleEnableSysMonitor = true;
                    ImgSrcSysMonitor = ImageSource.FromFile("systemmonitor.png");
                    LblSystemMonitorColor = AppTheme == AppTheme.Dark ? ColorCodes.SmokeColor : ColorCodes.BlackColor;
                }
                else
                {
                    IsVisibleDisableSysMonitor = true;
                    ImgSrcSysMonitor = ImageSource.FromFile("systemmonitor96_disable.png");
                    LblSystemMonitorColor = ColorCodes.DisabledValueColor;
                }

                if (ErrorHistoryButtonStatus > 0)
                {
                    // Error history and project information have separate dark and light images
                    // for both the enabled and the disabled state, so they change with the theme.
                    ImgErrorHistory = AppTheme == AppTheme.Dark ? ImageSource.FromFile("errorhistory_96_dark.png") : ImageSource.FromFile("errorhistory_96_light.png");
                    LblErrorHistoryColor = AppTheme == AppTheme.Dark ? ColorCodes.SmokeColor : ColorCodes.BlackColor;

                    IsVisibleEnableErrorHistory = true;
                }
                else
                {
                    IsVisibleDisableErrorHistory = true;
                    ImgErrorHistory = AppTheme == AppTheme.Dark ? ImageSource.FromFile("errorhistory96_dark_disable.png") : ImageSource.FromFile("errorhistory96_light_disable.png");
                    LblErrorHistoryColor = ColorCodes.DisabledValueColor;
                }

                if (ProjectButtonStatus > 0)
                {
                    ImgProjectInfo = AppTheme == AppTheme.Dark ? ImageSource.FromFile("projectinf_96_dark.png") : ImageSource.FromFile("projectinf_96_light.png");
                    LblProjectInfoColor = AppTheme == AppTheme.Dark ? ColorCodes.SmokeColor : ColorCodes.BlackColor;

                    IsVisibleEnableProjectInfo = true;
                }
                else
                {
                    IsVisibleDisableProjectInfo = true;
                    ImgProjectInfo = AppTheme == AppTheme.Dark ? ImageSource.FromFile("projectinf_96_dark_disable.png") : ImageSource.FromFile("projectinf_96_light_disable.png");
                    LblProjectInfoColor = ColorCodes.DisabledValueColor;
                }
            }
            catch (Exception ex)
            {
                ErrorLogging.LogError("MonitorVM::SetFramesState failed. " + ex.Message);
            }

        }



    }

   

}
