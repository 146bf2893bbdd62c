/*
 * Shows the selected PLC's error history as a list, with counts of errors and warnings.
 * FillErrorList reads the history through ClickPLC.SelectedPLC.ReadErrorHistory, or reuses the
 * cached lstPLCErrors. It then sorts by the Timestamp string, tags each entry with the error or
 * warning icon, and publishes a new ErrorHistoryList. The static bViewIndex holds the chosen order
 * (0 newest first, 1 oldest first), and every instance shares it. The settings frame, delete,
 * refresh and order-toggle commands all end in FillErrorList. Page load and refresh run it on a
 * background task, with their own indicator flags.
 */
using System.Windows.Input;
using System.Collections.ObjectModel;
using RemotePLC.Utilities;
using RemotePLC.Resources;
using RemotePLC.Models;
using RemotePLC.PopupViewModels;
using CommunityToolkit.Mvvm.Input;


namespace RemotePLC.ViewModels.ErrorHistoryVM
{
    public class ErrorHistoryVM : MyBaseViewModel
    {
        //*****************************************************************************
        #region Public - Properties

        private string _lblErrorCount;
        public string LblErrorCount
        {
            get { return _lblErrorCount; }
            set
            {
                SetProperty(ref _lblErrorCount, value);
            }
        }

        private string _lblWarningCount;
        public string LblWarningCount
        {
            get { return _lblWarningCount;}
            set
            {
                SetProperty(ref _lblWarningCount, value);
            }
        }

        private ImageSource _imgSrcBack;
        public ImageSource ImgSrcBack
        {
            get { return _imgSrcBack; }
            set
            {
               SetProperty(ref _imgSrcBack, value);
            }
        }

        private ImageSource _imgSrcRefresh;
        public ImageSource ImgSrcRefresh
        {
            get { return _imgSrcRefresh; }
            set
            {
                SetProperty(ref _imgSrcRefresh, value);
            }
        }

        private ImageSource _imgSrcSetting;
        public ImageSource ImgSrcSetting
        {
            get { return _imgSrcSetting; }
            set
            {
               SetProperty(ref _imgSrcSetting, value);
            }
        }

        private ImageSource _imgSrcDelete;
        public ImageSource ImgSrcDelete
        {
            get { return _imgSrcDelete; }
            set
            {
                SetProperty(ref _imgSrcDelete, value);
            }
        }

        private ImageSource _imgSrcError;
        public ImageSource ImgSrcError
        {
            get { return _imgSrcError; }
            set
            {
                SetProperty(ref _imgSrcError, value);
            }
        }

        private ImageSource _imgSrcWarning;
        public ImageSource ImgSrcWarning
        {
            get { return _imgSrcWarning; }
            set
            {
                SetProperty(ref _imgSrcWarning, value);
            }
        }
        
        private bool _isVisibleSettingList = false;
        public bool IsVisibleSettingList
        {
            get { return _isVisibleSettingList; }
            set
            {
                SetProperty(ref _isVisibleSettingList, value);
            }
        }

        private Color _lblNewTextColor;
        public Color LblNewTextColor
        {
            get { return _lblNewTextColor; }
            set
            {
               SetProperty(ref _lblNewTextColor, value);
            }
        }
        private Color _lblOldTextColor;
        public Color LblOldTextColor
        {
            get { return _lblOldTextColor; }
            set
            {
               SetProperty(ref _lblOldTextColor, value);
            }
        }

        /// <summary>
        /// IsRefreshingIndicator and IsVisibleStackProgress are driven only by DoRefresh during a
        /// manual refresh. The initial load uses the IndicatorStackIsVisible group instead.
        /// </summary>
        private bool _isRefreshingIndicator;
        public bool IsRefreshingIndicator
        {
            get { return _isRefreshingIndicator; }
            set
            {
                SetProperty(ref _isRefreshingIndicator, value);
            }
        }

        private bool _isVisibleStackProgress;
        public bool IsVisibleStackProgress
        {
            get { return _isVisibleStackProgress; }
            set
            {
                SetProperty(ref _isVisibleStackProgress, value);
            }
        }

        private bool _isVisibleErrorHistoryPage;
        public bool IsVisibleErrorHistoryPage
        {
            get { return _isVisibleErrorHistoryPage; }
            set
            {
                SetProperty(ref _isVisibleErrorHistoryPage, value);
            }
        }

        /// <summary>
        /// Together with IsLoadingPLCData and PageStackIsVisible, this is flipped by the background
        /// task in OnPageLoad. That task shows the loading indicator while the first read runs.
        /// </summary>
        private bool _IndicatorStackIsVisible;
        public bool IndicatorStackIsVisible
        {
            get { return _IndicatorStackIsVisible; }
            set
            {
               SetProperty(ref _IndicatorStackIsVisible, value);
            }
        }

        private bool _IsLoadingPLCData;
        public bool IsLoadingPLCData
        {
            get { return _IsLoadingPLCData; }
            set
            {
               SetProperty(ref _IsLoadingPLCData, value);
            }
        }
        private bool _PageStackIsVisible;
        public bool PageStackIsVisible
        {
            get { return _PageStackIsVisible; }
            set
            {
               SetProperty(ref _PageStackIsVisible, value);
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

        private ObservableCollection<PLCError> _errorHistoryList;
        /// <summary>
        /// FillErrorList replaces this collection rather than editing it, so bindings are notified
        /// through this setter.
        /// </summary>
        public ObservableCollection<PLCError> ErrorHistoryList
        {
            get {
                return _errorHistoryList;
            }
            set
            {
                _errorHistoryList = value;
                OnPropertyChanged(nameof(ErrorHistoryList));
            }
        }

        #endregion
        //********************************************************************************

        #region Local variable
        //0 == new 1 == old
        static int bViewIndex = Convert.ToInt32(ViewErrorSetting.New);
        /// <summary>
        /// Names the two values held in the static bViewIndex. Because the field is static, the
        /// chosen order carries over to the next instance of this view model.
        /// </summary>
        enum ViewErrorSetting
        {
            New,
            Old
        };
        public bool bAppearsFirstTime = true;
        #endregion

        /// <summary>
        /// Holds the last list returned by the PLC. Order toggles re-sort it in place without
        /// reading again, so it keeps whichever order was applied last.
        /// </summary>
        List<PLCError> lstPLCErrors;
        //*******************************************************************
        #region Constructor and Initializing

        public ErrorHistoryVM(CommPopupVM commPopupVM) : base(commPopupVM)
        {
            // The progress stack starts hidden and the page starts visible. OnPageLoad's task
            // changes these while the first read runs.
            this.LblActivityIndicator = AppResource.MessageID_79;

            this.IsRefreshingIndicator = false;

            this.IsVisibleStackProgress = false;
            this.IsVisibleErrorHistoryPage = true;

            OnPageLoad(AppTheme);
        }

        public override void OnPageLoad(AppTheme oSAppTheme)
        {
            try
            {
                base.OnPageLoad(oSAppTheme);

                //-----
                ImgSrcBack = Constant.ImgBack(oSAppTheme == AppTheme.Dark);
                // The icons are chosen here, before FillErrorList runs, because FillErrorList
                // copies ImgSrcError and ImgSrcWarning onto each entry. Entries keep those
                // references until the list is filled again.
                ImgSrcRefresh = Constant.ImgRefresh();
                ImgSrcSetting = ImageSource.FromFile("settings_fill0_wght400_grad0_opsz.png");
                ImgSrcDelete = ImageSource.FromFile("delete_fill0_wght400_grad0_opsz.png");
                // In the dark theme the string file name converts implicitly to an ImageSource.
                // The light branch builds it with FromFile.
                ImgSrcError = (oSAppTheme == AppTheme.Dark) ? "error_96_dark.png": ImageSource.FromFile("error_96_light.png");
                ImgSrcWarning = (oSAppTheme == AppTheme.Dark) ? "waring_96_dark.png" : ImageSource.FromFile("waring_96_light.png");
                
                UpdateColorOnSettingFrame();
                //-----
                Task.Run(async () =>
                {
                    // These flags are set from a thread-pool thread. The surrounding catch does
                    // not see exceptions thrown inside this task, but FillErrorList logs its own.
                    IndicatorStackIsVisible = true;
                    IsLoadingPLCData = true;
                    PageStackIsVisible = false;
                    IsVisibleErrorHistoryPage = false;
                    // Yields briefly after raising the loading flags, before the PLC read starts.
                    await Task.Delay(20);
                    // Uses the defaults, so the first load reads from the PLC and sorts newest
                    // first.
                    await FillErrorList();

                    IndicatorStackIsVisible = false;
                    IsLoadingPLCData = false;
                    PageStackIsVisible = true;
                    IsVisibleErrorHistoryPage = true;
                });
            }
            catch (Exception ex)
            {
                ErrorLogging.LogError("ErrorHistoryVM::OnPageLoad failed. " + ex.Message);
            }
        }

        /// <summary>
        /// With bReadFromPLC false, the cached lstPLCErrors is reused, so only the order changes.
        /// With bAsc true, the list is sorted oldest first; otherwise newest first.
        /// </summary>
        private async Task FillErrorList(bool bReadFromPLC = true,bool bAsc = false)
        {
            try
            {
                if (bReadFromPLC)
                {
                    lstPLCErrors =await ClickPLC.SelectedPLC.ReadErrorHistory();
                }

                // A null result clears any shown list and zeroes both counts. It leaves
                // ErrorHistoryList null if nothing was ever loaded.
                if(lstPLCErrors == null) //There are some errors but all fail to load
                {
                    ErrorHistoryList?.Clear();
                    LblErrorCount = "0";
                    LblWarningCount = "0";
                    return;
                }

                //Sorted lists by ascending or descending of timestamp
                if (bAsc){
                    // Compares Timestamp as strings, so the order is textual. For timestamps "T1"
                    // and "T2", ascending yields T1, T2. The descending branch swaps the arguments
                    // and yields T2, T1.
                    lstPLCErrors.Sort(delegate (PLCError x, PLCError y) {
                        return string.Compare(x.Timestamp, y.Timestamp);
                    });
                }
                else
                {
                    lstPLCErrors.Sort(delegate (PLCError x, PLCError y) {
                        return string.Compare(y.Timestamp, x.Timestamp);
                    });
                }


                int iWarningCount = 0;
                int iErrorCount = 0;

                // Raises one change notification for an empty list. The filled collection is then
                // built off to the side and assigned in one step, so the UI does not react to each
                // Add.
                ErrorHistoryList = new ObservableCollection<PLCError>();

                ObservableCollection<PLCError> oSColError = new ObservableCollection<PLCError>();
                foreach (PLCError plcError in lstPLCErrors)
                {
                    switch (plcError.Type)
                    {
                        case ErrorType.Error:
                            iErrorCount++;
                            plcError.ImgSrcErrorType = this.ImgSrcError;
                            break;
                        case ErrorType.Warning:
                            iWarningCount++;
                            plcError.ImgSrcErrorType = this.ImgSrcWarning;
                            break;
                        // Entries of any other type get no icon and count toward neither total.
                        // Example: 3 errors, 2 warnings and 1 other give "3", "2" and a 6-row
                        // list.
                        default:
                            plcError.ImgSrcErrorType = null;
                            break;
                    }
                    oSColError.Add(plcError);
                }

                
                ErrorHistoryList = oSColError;
               

                LblErrorCount = Convert.ToString(iErrorCount);
                LblWarningCount = Convert.ToString(iWarningCount);
            }
            catch (Exception ex)
            {
                ErrorLogging.LogError("ErrorHistoryVM::FillErrorList failed. " + ex.Message);
            }
        }
        #endregion
        //********************************************************************************
        #region Page functions
        private void UpdateColorOnSettingFrame() 
        {
            try
            {
                // Index 0 gives the New label the theme's selected color and the Old label the
                // plain color; index 1 reverses them. Any other value leaves both colors
                // unchanged. Colors follow the base AppTheme property, not the theme passed to
                // OnPageLoad.
                switch (bViewIndex)
                {
                    case 0:
                        LblOldTextColor = (AppTheme == AppTheme.Light) ? ColorCodes.BlackColor : ColorCodes.SmokeColor;
                        LblNewTextColor = (AppTheme == AppTheme.Light) ? ColorCodes.LightLblSelectedColor : ColorCodes.DarkLblSelectedColor;

                        break;
                    case 1:
                        LblNewTextColor = (AppTheme == AppTheme.Light) ? ColorCodes.BlackColor : ColorCodes.SmokeColor;
                        LblOldTextColor = (AppTheme == AppTheme.Light) ? ColorCodes.LightLblSelectedColor : ColorCodes.DarkLblSelectedColor;
                        break;
                }
            }
            catch (Exception ex)
            {
                ErrorLogging.LogError("ErrorHistoryVM::UpdateColorOnSettingFrame failed. " + ex.Message);
            }
        }
        #endregion
        //********************************************************************************
        #region Commands

        public ICommand BackTappedCommand { get { return new Command(BackTapped); } }

        public ICommand SettingClicked
        {
            get { return new Command(SettingClickedCommand); }
        }

        private void SettingClickedCommand(object obj)
        {
            try
            {
                // Each tap on the settings icon opens or closes the order-choice frame.
                this.IsVisibleSettingList = !this.IsVisibleSettingList;
            }
            catch (Exception ex)
            {
                ErrorLogging.LogError("ErrorHistoryVM::SettingClickedCommand failed. " + ex.Message);
            }
        }

        public ICommand ToHideListFrame
        {
            get { return new Command(OnHideListFrame); }
        }
        private void OnHideListFrame()
        {
            try
            {
                // Always closes the frame, whatever its current state.
                this.IsVisibleSettingList = false;
            }
            catch (Exception ex)
            {
                ErrorLogging.LogError("ErrorHistoryVM::OnHideListFrame failed. " + ex.Message);
            }
        }

        public ICommand CmdDelete { get { return new Command(CmdDeleteTapped); } }
        private async void CmdDeleteTapped() 
        {
            // Uses the shared navigation lock. Every exit below releases it: the empty case
            // releases it itself because it returns early.
            if (!SetNavigating(true)) { return; }

            try
            {
                // If nothing has been loaded yet, lstPLCErrors is null. Reading Count then throws
                // into the catch, which logs it and releases the lock.
                if (this.lstPLCErrors.Count <= 0)
                {
                    HelperFunc.ShowToast(AppResource.MessageID_20);
                    SetNavigating(false);
                    return;
                }

                bool isOK = await Application.Current.MainPage.DisplayAlert("", AppResource.MessageID_6, "Yes", "No");

                if (isOK)
                {
                    await ClickPLC.SelectedPLC.ClearErrorHistory();
                    // After clearing, the history is read again from the PLC. bViewIndex 0 keeps
                    // descending order and 1 switches to ascending.
                    await FillErrorList(true, (bViewIndex == 0) ? false : true);
                }
            }
            catch (Exception ex)
            {
                ErrorLogging.LogError("ErrorHistoryVM::CmdDeleteTapped failed. " + ex.Message);
            }
            SetNavigating(false);
        }

        public ICommand LblOldListView { get { return new Command(LblOldListViewTapped); } }
        private async void LblOldListViewTapped() 
        {
            try
            {
                // Tapping the order that is already active returns at once and leaves the frame
                // open.
                if (bViewIndex == Convert.ToInt32(ViewErrorSetting.Old)) { return; }
                bViewIndex = Convert.ToInt32(ViewErrorSetting.Old);

                UpdateColorOnSettingFrame();
                // Re-sorts the cached list oldest first without contacting the PLC. The frame
                // closes afterwards.
                await FillErrorList(false,true);

                this.IsVisibleSettingList = false;
            }
            catch (Exception ex)
            {
                ErrorLogging.LogError("ErrorHistoryVM::LblOldListViewTapped failed. " + ex.Message);
            }
        }

        public ICommand LblNewListView { get { return new Command(LblNewListViewTapped); } }
        private async void LblNewListViewTapped() 
        {
            try
            {
                if (bViewIndex == Convert.ToInt32(ViewErrorSetting.New)) { return; }
                bViewIndex = Convert.ToInt32(ViewErrorSetting.New);

                UpdateColorOnSettingFrame();
                // Omitting bAsc re-sorts the cached list newest first, again without a PLC read.
                await FillErrorList(false);

                this.IsVisibleSettingList = false;
            }
            catch (Exception ex)
            {
                ErrorLogging.LogError("ErrorHistoryVM:LblNewListViewTapped failed. " + ex.Message);
            }
        }

        public ICommand RefreshBtnTapped { get { return new Command(RefreshBtnCmnd); } }

        bool bIsRefreshing = false;
        private void RefreshBtnCmnd()
        {
            // bIsRefreshing blocks a second tap while a refresh is running. The navigation lock
            // taken next stays held until DoRefresh finishes on the background thread.
            if (bIsRefreshing) { return; }
            if(!SetNavigating(true)){ return; }

            try
            {
                bIsRefreshing = true;

                // Task.Run returns right away, so this method does not wait for the refresh.
                // DoRefresh clears both guards itself.
                Task.Run(DoRefresh);
            }
            catch (Exception ex)
            {
                ErrorLogging.LogError("ErrorHistoryVM::RefreshBtnTapped failed. " + ex.Message);
            }

        }

        private async void DoRefresh()
        {

            try
            {
                // Shows the refresh indicators, then reads from the PLC again in the order set by
                // bViewIndex.
                IsRefreshingIndicator = true;
                IsVisibleStackProgress = true;
                await Task.Delay(20);

                await FillErrorList(true, (bViewIndex == 0) ? false : true);
                // Keeps the indicators visible for an extra 500 ms after the list is filled,
                // before hiding them and clearing bIsRefreshing.
                await Task.Delay(500);

                IsRefreshingIndicator = false;
                IsVisibleStackProgress = false;
                bIsRefreshing = false;

            }
            catch (Exception ex)
            {
                ErrorLogging.LogError("ErrorHistoryVM::DoRefresh failed. " + ex.Message);
            }
            // Released here rather than in RefreshBtnCmnd, so navigation stays locked until the
            // refresh ends.
            SetNavigating(false);
        }
        public ICommand OnNavigatedToCommand { get { return new Command(OnNavigatedTo); } }
        public override void OnNavigatedTo()
        {
            try
            {
                base.OnNavigatedTo();
            }
            catch (Exception ex)
            {
                ErrorLogging.LogError("ErrorHistoryVM::OnNavigatedTo failed. " + ex.Message);
            }
        }

        public ICommand OnNavigatedFromCommand { get { return new Command(OnNavigatedFrom); } }
        public override void OnNavigatedFrom()
        {
            try
            {
                base.OnNavigatedFrom();
            }
            catch (Exception ex)
            {
                ErrorLogging.LogError("ErrorHistoryVM::OnNavigatedFrom failed. " + ex.Message);
            }
        }
        #endregion
    }



}
