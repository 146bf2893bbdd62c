/*
 * Backs a license page that shows a back-button image chosen for the light or dark theme, passes
 * page lifecycle events to the base view model and logs any failure, and opens the license text
 * outside the app through a tap command.
 */
using System.Windows.Input;
using RemotePLC.PopupViewModels;
using RemotePLC.Utilities;

namespace RemotePLC.ViewModels.LogIn
{
    public class LicenseVM : MyBaseViewModel
    {
        private ImageSource _imgSrcBack;
        public ImageSource ImgSrcBack
        {
            get => _imgSrcBack;
            set => SetProperty(ref _imgSrcBack, value);
        }

        public LicenseVM(CommPopupVM commPopupVM) : base(commPopupVM)
        {
            // Sets the back image during construction, before the page binds to it. The theme
            // value comes from the base class's AppTheme.
            OnPageLoad(AppTheme);
        }

        public override void OnPageLoad(AppTheme AppTheme)
        {
            try
            {
                // The boolean passed to Constant.ImgBack picks the dark-theme image only when the
                // theme is Dark. Any other value, including Unspecified, gets the light image.
                ImgSrcBack = Constant.ImgBack(AppTheme == AppTheme.Dark);
            }
            catch (Exception ex)
            {
                ErrorLogging.LogError("LicenseVM::OnPageLoad Failed. " + ex.Message);
            }
        }

        /// <summary>
        /// Each read of these command properties builds a new Command that the view binds to.
        /// </summary>
        public ICommand OnNavigatedToCommand => new Command(OnNavigatedTo);

        public override void OnNavigatedTo()
        {
            try
            {
                base.OnNavigatedTo();
            }
            catch (Exception ex)
            {
                ErrorLogging.LogError("LicenseVM::OnNavigatedTo failed " + ex.Message);
            }
        }

        public ICommand OnNavigatedFromCommand => new Command(OnNavigatedFrom);

        public ICommand BackTappedCommand => new Command(BackTapped);

        public override void OnNavigatedFrom()
        {
            try
            {
                base.OnNavigatedFrom();
            }
            catch (Exception ex)
            {
                ErrorLogging.LogError("LicenseVM::OnNavigatedFrom failed. " + ex.Message);
            }
        }

        /// <summary>
        /// Hands the address to the platform launcher, so the text opens in an external app rather
        /// than inside this page.
        /// </summary>
        public ICommand TapCommand => new Command(async () =>
            await Launcher.OpenAsync("https://www.apache.org/licenses/LICENSE-2.0"));

    }
}
