using RemotePLC.PopupViewModels;
using RemotePLC.Utilities;
using System.Windows.Input;

namespace RemotePLC.ViewModels.SystemMonitorVM
{
    /// <summary>
    /// The System Monitor page draws and polls the modules in its code-behind; its view model
    /// gives it the header and the lifecycle.
    /// </summary>
    public class SystemMonitorVM : MyBaseViewModel
    {
        private ImageSource _imgSrcBack;
        public ImageSource ImgSrcBack
        {
            get => _imgSrcBack;
            set => SetProperty(ref _imgSrcBack, value);
        }

        public SystemMonitorVM(CommPopupVM commPopupVM) : base(commPopupVM)
        {
            OnPageLoad(AppTheme);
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
                ErrorLogging.LogError("SystemMonitorVM::OnPageLoad failed. " + ex.Message);
            }
        }

        public ICommand BackTappedCommand => new Command(BackTapped);
        public ICommand OnNavigatedToCommand => new Command(OnNavigatedTo);
        public ICommand OnNavigatedFromCommand => new Command(OnNavigatedFrom);
    }
}
