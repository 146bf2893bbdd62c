/*
 * Backs the page that shows the text of one scanned code. Shell fills TxtScanValue from the
 * "ScanResult" query parameter that the reader page sends. OnNavigatedTo copies it into the bound
 * TxtScanResult and, after three seconds, goes back on its own if this page is still current. The
 * refresh button only shows an alert, and SetNavigating guards it so repeated taps are ignored
 * until the alert closes.
 */
using RemotePLC.PopupViewModels;
using RemotePLC.Resources;
using RemotePLC.Utilities;
using System.Windows.Input;

namespace RemotePLC.ViewModels.QRVM
{
    [QueryProperty(nameof(TxtScanValue), "ScanResult")]
    public class QR_ScanResultVM : MyBaseViewModel
    {
        public string TxtScanValue { get; set; }
        private ImageSource _imgSrcBack;
        private string _txtScanResult;
        public ImageSource ImgSrcBack
        {
            get => _imgSrcBack;
            set => SetProperty(ref _imgSrcBack, value);
        }
        public string TxtScanResult
        {
            get => _txtScanResult;
            set => SetProperty(ref _txtScanResult, value);
        }
        /// <summary>
        /// Sets the back icon for the current theme at construction; failures are only logged.
        /// </summary>
        public QR_ScanResultVM(CommPopupVM commPopupVM) : base(commPopupVM)
        {
            try
            {
                OnPageLoad(AppTheme);
            }
            catch (Exception ex)
            {
                ErrorLogging.LogError("QR_ScanResultVM::QR_ScanResultVM failed. " + ex.Message);
            }
        }
        public override void OnPageLoad(AppTheme oSAppTheme)
        {
            try
            {
                base.OnPageLoad(oSAppTheme);
                ImgSrcBack = Constant.ImgBack(oSAppTheme == AppTheme.Dark);
            }
            catch (Exception ex)
            {
                ErrorLogging.LogError("QR_ScanResultVM::OnPageLoad failed. " + ex.Message);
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
        /// <summary>
        /// async void: the page shows the scanned text for 3 seconds and then navigates back on its
        /// own, unless it is no longer shown; errors, including those from the delayed navigation,
        /// only get logged.
        /// </summary>
        public override async void OnNavigatedTo()
        {
            try
            {
                base.OnNavigatedTo();
                // Copied on every arrival, so each new scan value replaces the previous text.
                TxtScanResult = TxtScanValue;
                // If the user has left earlier, the page shown now is not this one and stays.
                await Task.Delay(3000);
                if (Shell.Current.CurrentPage?.BindingContext == this)
                    await DoGoBackAsync();
            }
            catch (Exception ex)
            {
                ErrorLogging.LogError("QR_ScanResultVM::OnNavigatedTo failed. " + ex.Message);
            }
        }
        public ICommand OnNavigatedFromCommand
        {
            get
            {
                return new Command(OnNavigatedFrom);
            }
        }
        public override void OnNavigatedFrom()
        {
            try
            {
                base.OnNavigatedFrom();
            }
            catch (Exception ex)
            {
                ErrorLogging.LogError("QR_ScanResultVM::OnNavigatedFrom failed. " + ex.Message);
            }
        }
        #endregion NAVIGATATIONS
        #region RefreshBtnTapped
        public ICommand RefreshBtnTapped
        {
            get
            {
                return new Command(RefreshBtnCmnd);
            }
        }
        /// <summary>
        /// SetNavigating(true) refuses while another navigation is in progress. The flag is cleared
        /// after the alert closes, and because errors are caught, the release is always reached.
        /// </summary>
        private async void RefreshBtnCmnd()
        {
            if (!SetNavigating(true))
            { return; }
            try
            {
                await Application.Current.MainPage.DisplayAlert("", AppResource.MessageID_21, AppResource.MessageID_66);
            }
            catch (Exception ex)
            {
                ErrorLogging.LogError("QR_ScanResultVM::RefreshBtnCmnd failed. " + ex.Message);
            }
            SetNavigating(false);
        }
        #endregion RefreshBtnTapped
    }
}
