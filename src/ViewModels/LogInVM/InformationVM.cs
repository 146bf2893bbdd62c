using System.Windows.Input;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Devices;
using RemotePLC.PopupViewModels;
using RemotePLC.Resources;
using RemotePLC.Utilities;

namespace RemotePLC.ViewModels.LogInVM
{
    public class InformationVM : MyBaseViewModel
    {
        private ImageSource _imgSrcBack;
        public ImageSource ImgSrcBack
        {
            get => _imgSrcBack;
            set => SetProperty(ref _imgSrcBack, value);
        }

        /// <summary>
        /// Starts true and is cleared by the first OnPageLoad, which the constructor makes. Later
        /// calls skip the one-time setup.
        /// </summary>
        private bool bOnce = true;

        public InformationVM(CommPopupVM commPopupVM) : base(commPopupVM)
        {
            try
            {
                OnPageLoad(AppTheme);

                // The resource text is the default. It is replaced by a year range ending at the
                // current year once the clock passes the fixed start year in the string.
                LblInfoCopyright = AppResource.MessageID_5;

                // The year is read only at construction, so an instance kept alive into a new year
                // keeps its earlier text.
                var year = DateTime.Now.Year;

                if (year > 2024)
                {
                    LblInfoCopyright = "Copyright (C) 2024-" + year.ToString() + " " + AppResource.MessageID_61;
                }
            }
            catch (Exception ex)
            {
                ErrorLogging.LogError("InformationVM::InformationVM Failed. " + ex.Message);
            }
        }

        public override void OnPageLoad(AppTheme AppTheme)
        {
            try
            {
                // To make sure below are executed once
                if (bOnce)
                {
                    bOnce = false;

                    // The version text is a fixed literal in this code, not a value read at run
                    // time.
                    LblVersion = "1.1";
                    ImgClick = ImageSource.FromFile("click.png");
                }

                // To allow below to execute even if the app theme just changed while app was in background
                ImgSrcBack = Constant.ImgBack(AppTheme == AppTheme.Dark);
            }
            catch (Exception ex)
            {
                ErrorLogging.LogError("InformationVM::OnPageLoad Failed. " + ex.Message);
            }
        }

        public ICommand BackTappedCommand => new Command(BackTapped);

        private string _lblInfoCopyright;
        public string LblInfoCopyright
        {
            get => _lblInfoCopyright;
            set => SetProperty(ref _lblInfoCopyright, value);
        }

        private string _lblVersion;
        public string LblVersion
        {
            get => _lblVersion;
            set => SetProperty(ref _lblVersion, value);
        }

        private ImageSource _imgClick;
        public ImageSource ImgClick
        {
            get => _imgClick;
            set => SetProperty(ref _imgClick, value);
        }

        public ICommand CmdBtnPrivacyPolicy => new Command(PrivacyPolicyLinkPressed);
        /// <summary>
        /// These link handlers open external pages in the system browser through Browser.OpenAsync.
        /// </summary>
        private async void PrivacyPolicyLinkPressed()
        {
            await Browser.OpenAsync("https://www.plcvendor.example/help/privacy-policy");
        }

        public ICommand CmdBtnAutomationHomePage => new Command(AutomationHomePageLinkPressed);

        private async void AutomationHomePageLinkPressed()
        {
            await Browser.OpenAsync("https://www.plcvendor.example/home");
        }

        public ICommand CmdBtnLicenses => new Command(LicenseUsedPressed);
        private async void LicenseUsedPressed()
        {
            try
            {
                // Navigates by the "License" route name through the base class's OnPageJump. A
                // failure is logged rather than raised.
                await OnPageJump("License", null);
            }
            catch (Exception ex)
            {
                ErrorLogging.LogError("InformationVM::LicenseUsedPressed failed " + ex.Message);
            }
        }
        public ICommand CmdBtnTutorial => new Command(CmdBtnTutorialPressed);
        private void CmdBtnTutorialPressed()
        {
        }
        public ICommand OnNavigatedToCommand => new Command(OnNavigatedTo);

        /// <summary>
        /// Like the navigated-from override below, this only forwards to the base view model and
        /// logs any failure with the method name.
        /// </summary>
        public override void OnNavigatedTo()
        {
            try
            {
                base.OnNavigatedTo();
            }
            catch (Exception ex)
            {
                ErrorLogging.LogError("InformationVM::OnNavigatedTo failed " + ex.Message);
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
                ErrorLogging.LogError("InformationVM::OnNavigatedFrom failed. " + ex.Message);
            }
        }
    }
}
