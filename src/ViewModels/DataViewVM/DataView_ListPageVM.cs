/*
 * Builds the list of data-view names for the selected PLC account and opens the chosen one.
 * OnPageLoad reads the account's DataView items from ClickPLC.SelectedPLC's settings JSON and
 * keeps only those flagged UseThisList, in their stored order. Selecting a name goes through the
 * EngineSelected setter. That setter starts OnEngineSelection, which jumps to the "DataView_View"
 * page with the name as "selectedEngine" and then records it in the recently-opened list. IsEnable
 * is false while that jump runs, and the refresh button only shows a message.
 */
using System.Windows.Input;
using System.Collections.ObjectModel;
using RemotePLC.Utilities;
using RemotePLC.Resources;
using RemotePLC.Models;
using RemotePLC.Models.JsonData;
using RemotePLC.PopupViewModels;
using CommunityToolkit.Mvvm.Input;

namespace RemotePLC.ViewModels.DataViewVM {
    public class DataView_ListPageVM : MyBaseViewModel
    {
        //***********************************************************************************
        #region Public Proporties

        private ImageSource _imgSrcBack;
        public ImageSource ImgSrcBack
        {
            get { return _imgSrcBack; }
            set
            {
                SetProperty(ref _imgSrcBack, value);
            }
        }

        #endregion
        //**********************************************************************************
        #region Local and Private
        private bool _isEnable = true;
        /// <summary>
        /// Raises PropertyChanged on every assignment, even when the value is unchanged.
        /// OnEngineSelection clears it before the page jump and sets it again afterwards.
        /// </summary>
        public bool IsEnable
        {
            get
            {
                return _isEnable;
            }
            set
            {
                _isEnable = value;
                OnPropertyChanged(nameof(IsEnable));
            }
        }

        private ObservableCollection<string> engineList;
        public ObservableCollection<string> EngineList
        {
            get
            {
                return engineList;
            }
            set
            {
                this.engineList = value;
                OnPropertyChanged(nameof(this.EngineList));
            }

        }

        private string _engineSelected;
        public string EngineSelected
        {
            get { return _engineSelected; }
            // On a non-null value the setter starts navigation and then assigns null through
            // itself. That inner call stores null and returns at the null check, so only the outer
            // OnPropertyChanged fires. The bound selection therefore reads back as null, which
            // lets the same name be picked again.
            set
            {
                this._engineSelected = value;
                if (this._engineSelected == null) { return; }
                OnEngineSelection(this._engineSelected);
                this.EngineSelected = null;
                OnPropertyChanged(nameof(this.EngineSelected));
            }
        }

        /// <summary>
        /// Being async void, this runs up to the first await inside the setter and finishes later.
        /// The recently-list entry is added only after OnPageJump completes without throwing. If
        /// the jump fails, the entry is skipped, the error is logged, and IsEnable is still
        /// restored.
        /// </summary>
        private async void OnEngineSelection(string engineName)
        {
            IsEnable = false;
            try
            {
                Dictionary<string, object> parameters = new Dictionary<string, object>();
                parameters.Add("selectedEngine", engineName);
                await OnPageJump("DataView_View",parameters);

                //Add the engine opened to recently list
                ClickPLC.SelectedPLC.DB.AddToRecently("Remote PLC \n Monitor", engineName);
            }
            catch (Exception ex)
            {
                ErrorLogging.LogError("DataView_ListPageVM::OnEngineSelection failed. " + ex.Message);
            }
            IsEnable = true;
        }
        #endregion
        //***********************************************************************************
        #region Constructor
        public DataView_ListPageVM(CommPopupVM commPopupVM) : base(commPopupVM)
        {
            // Loads with the AppTheme value available at construction time.
            OnPageLoad(AppTheme);
        }

        public override void OnPageLoad(AppTheme oSAppTheme)
        {
            try
            {
                base.OnPageLoad(oSAppTheme);

                ImgSrcBack = Constant.ImgBack(oSAppTheme == AppTheme.Dark);

                // The account is matched by lowercasing each stored AccountName and comparing it
                // to SelectedPLC.AccountName exactly as stored. If no account matches, Find
                // returns null and the member access throws. The catch then logs it, and
                // EngineList is left as it was before, which is null on the first load.
                List<DataViewItem> dataViewitemset = ClickPLC.SelectedPLC.remotePLCSettingJson.AccountsInfo
                    .Find(x => x.AccountName.ToLower() == ClickPLC.SelectedPLC.AccountName)
                    .RemotePLCSettingItems.DataView;

                EngineList = new ObservableCollection<string>();

                // Example: items A (UseThisList true), B (false) and C (true) give EngineList
                // ["A", "C"].
                foreach (var item in dataViewitemset)
                {
                    if (item.UseThisList)
                    {
                        EngineList.Add(item.ListName);
                    }
                }

            }
            catch (Exception ex)
            {
                ErrorLogging.LogError("DataView_ListPageVM::OnPageLoad failed. " + ex.Message);
            }
        }
        #endregion

        //****************************************************************************************
        #region Commands
        public ICommand BackTappedCommand { get { return new Command(BackTapped); } }

        public ICommand OnNavigatedToCommand { get { return new Command(OnNavigatedTo); } }
        public override void OnNavigatedTo()
        {
            try {
                base.OnNavigatedTo();}
            catch (Exception ex)
                {ErrorLogging.LogError("DataView_ListPageVM::OnNavigatedTo failed. " + ex.Message);}
        }

        public ICommand OnNavigatedFromCommand { get { return new Command(OnNavigatedFrom); } }
        public override void OnNavigatedFrom()
        {
            try {
                base.OnNavigatedFrom();}
            catch (Exception ex)
            {ErrorLogging.LogError("DataView_ListPageVM::OnNavigatedFrom failed. " + ex.Message);}
        }

        public ICommand RefreshBtnTapped { get { return new Command(RefreshBtnCmnd); } }
        private async void RefreshBtnCmnd()
        {
            // If SetNavigating(true) returns false, the tap is ignored. Otherwise the lock is
            // released only after the alert is dismissed, or after a logged failure.
            if (!SetNavigating(true)) { return; }
            try
            {
                await Application.Current.MainPage.DisplayAlert("", AppResource.MessageID_21, AppResource.MessageID_66);
            }
            catch (Exception ex)
            {
                ErrorLogging.LogError("DataView_ListPageVM::RefreshBtnCmnd failed. " + ex.Message);
            }
            SetNavigating(false);
        }
        #endregion
    }
}
