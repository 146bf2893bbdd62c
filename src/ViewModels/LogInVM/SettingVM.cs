/*
 * Backs the settings page, which offers two destructive actions, each behind a Yes/No prompt:
 * deleting saved login information and clearing all stored data. Each handler takes
 * SetNavigating(true) as a guard and returns at once if it is already held, which keeps a second
 * tap from opening a second prompt. The handler releases the guard after its try/catch, so it is
 * freed even when the action throws.
 */
using System.Windows.Input;
using Microsoft.Maui.Controls;
using RemotePLC.PopupViewModels;
using RemotePLC.Resources;
using RemotePLC.Utilities;

namespace RemotePLC.ViewModels.LogInVM
{
    public class SettingVM : MyBaseViewModel
    {
        public SettingVM(CommPopupVM commPopupVM) : base(commPopupVM)
        {

            OnPageLoad(AppTheme);
        }

        private ImageSource _imgSrcBack;
        //========================================================
        public ImageSource ImgSrcBack
        {
            get => _imgSrcBack;
            set => SetProperty(ref _imgSrcBack, value);
        }

        private ImageSource _imgSrcDelete;
        //========================================================
        public ImageSource ImgSrcDelete
        {
            get => _imgSrcDelete;
            set => SetProperty(ref _imgSrcDelete, value);
        }
        /// <summary>
        /// Only the back icon follows the theme; the delete icon is a fixed file.
        /// </summary>
        public override void OnPageLoad(AppTheme AppTheme)
        {
            Microsoft.Maui.ApplicationModel.AppTheme ap = AppTheme;
            ImgSrcBack = Constant.ImgBack(ap == Microsoft.Maui.ApplicationModel.AppTheme.Dark);
            ImgSrcDelete = ImageSource.FromFile("delete_fill0_wght400_grad0_opsz.png");
        }
        public ICommand BackTappedCommand => new Command(BackTapped);
        public ICommand CmdDeleteInfo => new Command(CmdDeleteInfoTapped);
        /// <summary>
        /// Removes saved credentials only after the user answers Yes to the prompt.
        /// </summary>
        async void CmdDeleteInfoTapped()
        {
            if (!SetNavigating(true))
            {
                return;
            }
            try
            {
                if (await Application.Current.MainPage.DisplayAlert("", AppResource.MessageID_7, "Yes", "No"))
                {
                    HelperFunc.DeleteLoginInformation();
                }
            }
            catch (Exception ex)
            {
                ErrorLogging.LogError("SettingVM::CmdDeleteInfoTapped Failed. " + ex.Message);
            }
            SetNavigating(false);
        }


        public ICommand CmdClearData => new Command(CmdClearDataTapped);
        /// <summary>
        /// After a Yes answer, this deletes the PLC data directory. It then removes the checksum
        /// entry of each MAC listed in the "MAC" preference, removes the list itself and finally
        /// clears all preferences.
        /// </summary>
        async void CmdClearDataTapped()
        {
            if (!SetNavigating(true))
            {
                return;
            }
            try
            {
                if (await Application.Current.MainPage.DisplayAlert("", AppResource.MessageID_8, "Yes", "No"))
                {
                    HelperFunc.DeleteAllData(Utilities.Database.Database.PLCDataDirectory());

                    // "MAC" holds a comma-separated list; for example, "AA,BB" leads to removal of
                    // the keys "AACheckSum" and "BBCheckSum".
                    string allMacAddress = Preferences.Get("MAC", "");
                    if (allMacAddress != "")
                    {
                        var splitMacAddress = allMacAddress.Split(',');
                        foreach (var item in splitMacAddress)
                        {
                            if (Preferences.Default.ContainsKey(item + "CheckSum"))
                            {
                                Preferences.Default.Remove(item + "CheckSum");
                            }
                        }
                    }

                    Preferences.Default.Remove("MAC");

                    Preferences.Clear();
                }
            }
            catch (Exception ex)
            {
                ErrorLogging.LogError("SettingVM::CmdClearDataTapped Failed. " + ex.Message);
            }
            // Released after the catch so the guard never stays held.
            SetNavigating(false);
        }


        public ICommand OnNavigatedToCommand => new Command(OnNavigatedTo);
        public override void OnNavigatedTo()
        {
            try
            {
                base.OnNavigatedTo();
            }
            catch (Exception ex)
            {
                ErrorLogging.LogError("SettingVM::OnNavigatedTo failed. " + ex.Message);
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
                ErrorLogging.LogError("SettingVM::OnNavigatedFrom failed. " + ex.Message);
            }
        }
    }
}
