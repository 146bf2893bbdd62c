/*
 * Backs the start menu, where the user picks a BLE or Wi-Fi connection. Each choice checks that
 * its radio is usable, records the mode in the static Constant.APPMODE and moves to the matching
 * browse page. When the radio is off, an Android AlertDialog offers a shortcut to the system
 * settings page and the mode is left unchanged. The Bluetooth state comes from the Plugin.BLE
 * adapter captured in the constructor. Leaving this page clears ClickPLC.SelectedPLC, so the
 * browse pages must set a PLC again before the login page reads it.
 */
using System;
using System.Linq;
using System.Windows.Input;
using Microsoft.Maui.Controls;
using Microsoft.Maui.ApplicationModel;
using Plugin.BLE.Abstractions.Contracts;
using RemotePLC.Models;
using RemotePLC.PopupViewModels;
using RemotePLC.Utilities;
using Android.App;
using Android.Content;
using Plugin.BLE;

namespace  RemotePLC.ViewModels.LogInVM
{
    public class StartMenuVM : MyBaseViewModel
    {

        public ImageSource ImgSrcInfo
        {
            get => _imgSrcInfo;
            set => SetProperty(ref _imgSrcInfo, value);
        }
        private ImageSource _imgSrcInfo;
        //========================================================
        public ImageSource ImgClickPlusLogo
        {
            get => _imgClickPlusLogo;
            set => SetProperty(ref _imgClickPlusLogo, value);
        }
        private ImageSource _imgClickPlusLogo;
        //========================================================
        public ImageSource ImgClickPlusPhoto
        {
            get => _imgClickPlusPhoto;
            set => SetProperty(ref _imgClickPlusPhoto, value);
        }
        private ImageSource _imgClickPlusPhoto;
        //========================================================
        public ImageSource ImgSrcWifi
        {
            get => _imgSrcWifi;
            set => SetProperty(ref _imgSrcWifi, value);
        }
        private ImageSource _imgSrcWifi;
        //========================================================
        public ImageSource ImgSrcBluetooth
        {
            get => _imgSrcBluetooth;
            set => SetProperty(ref _imgSrcBluetooth, value);
        }
        private ImageSource _imgSrcBluetooth;
        //========================================================
        public StartMenuVM(CommPopupVM commPopupVM) : base(commPopupVM)
        {
            try
            {
                // Captures the shared Plugin.BLE instance once; its State is read again on each
                // BLE tap.
                ble = CrossBluetoothLE.Current;
                OnPageLoad(AppTheme);
            }
            catch (Exception ex)
            {
                ErrorLogging.LogError("StartMenuVM::StartMenuVM Failed. " + ex.Message);
            }
        }
        public override void OnPageLoad(AppTheme AppTheme)
        {
            try
            {
                ImgSrcInfo = ImageSource.FromFile("info_fill0_wght400_grad0_opsz.png");
                ImgSrcBluetooth = ImageSource.FromFile("bluetooth_fill0_wght400_grad0_opsz.png");
                ImgSrcWifi = ImageSource.FromFile("wifi_fill0_wght400_grad0_opsz.png");
                ImgClickPlusLogo = ImageSource.FromFile("click_logo.png");
                ImgClickPlusPhoto = ImageSource.FromFile("c2_01cpu_with_c2_14d1_want.png");
            }
            catch (Exception ex)
            {
                ErrorLogging.LogError("StartMenuVM::OnPageLoad failed. " + ex.Message);
            }

        }

        public ICommand CmdInfoFrame => new Command(CmdInfoFrameClicked);
        /// <summary>
        /// The catch logs under the name Adapter_DeviceDiscovered rather than this method's name.
        /// </summary>
        async void CmdInfoFrameClicked()
        {
            try
            {
                await OnPageJump("Information");

            }
            catch (Exception ex)
            {
                ErrorLogging.LogError("StartMenuVM::Adapter_DeviceDiscovered failed. " + ex.Message);
            }

        }

        public ICommand CmdBLEFrame => new Command(CmdBLEFrameClicked);


        /// <summary>
        /// Continues to BLE browsing only when the adapter reports On; any other state shows the
        /// settings dialog and returns before APPMODE is touched.
        /// </summary>
        async void CmdBLEFrameClicked()
        {
            try
            {

                if (ble.State != BluetoothState.On)
                {
                    AlertDialog ad = null;

                    // The dialog is built on MainActivity.Instance, so it needs a live Android
                    // activity.
                    ad = new AlertDialog.Builder(MainActivity.Instance).Create();

                    ad.SetMessage("\"Remote PLC\" would like to use Bluetooth for new connections");
                    ad.SetCancelable(true);
                    // The back button can dismiss the dialog, but a touch outside it cannot.
                    ad.SetCanceledOnTouchOutside(false);
                    ad.SetButton("Settings", (a, b) =>
                    {
                        // Opens the system Bluetooth settings from the current activity, then
                        // calls Show on the same dialog again.
                        Platform.CurrentActivity.StartActivity(new Intent().SetAction("android.settings.BLUETOOTH_SETTINGS"));
                        ad.Show();
                    });
                    // Android dismisses the dialog on any button press, so Close needs no action
                    // of its own.
                    ad.SetButton2("Close", (a, b) => { return; });
                    ad.Show();
                    return;
                }
             

                    // Set before the jump because the browse and login pages choose their code
                    // path from APPMODE.
                    Constant.APPMODE = Constant.AppMode.ModeBLE;
                    await OnPageJump("Browse_BLE");
                

            }
            catch (Exception ex)
            {
                ErrorLogging.LogError("StartMenuVM::CmdBLEFrameClicked failed. " + ex.Message);
            }
        }


        public ICommand CmdWiFiFrame => new Command(CmdWiFiFrameClicked);
        async void CmdWiFiFrameClicked()
        {
            try
            {
                // The Wi-Fi check is bypassed on iOS; elsewhere a Wi-Fi connection profile must be
                // present.
                if (Connectivity.ConnectionProfiles.Contains(ConnectionProfile.WiFi) || Microsoft.Maui.Devices.DeviceInfo.Current.Platform == Microsoft.Maui.Devices.DevicePlatform.iOS)
                {
                    // As on the BLE path, the mode is set before the jump, because the browse and
                    // login pages read APPMODE.
                    Constant.APPMODE = Constant.AppMode.ModeWiFi;
                    await OnPageJump("Browse_WiFi");
                }
                else
                {
                    AlertDialog ad = null;

                    ad = new AlertDialog.Builder(MainActivity.Instance).Create();

                    ad.SetMessage("Turn on Wi-Fi to allow 'Remote PLC' to connect to accessories.");
                    ad.SetCancelable(true);
                    ad.SetCanceledOnTouchOutside(false);
                    ad.SetButton("Settings", (a, b) =>
                    {
                        Intent i = new Intent();
                        i.SetAction("android.settings.WIFI_SETTINGS");
                        // NewTask is required because the activity is started from the application
                        // context rather than from an activity.
                        i.AddFlags(ActivityFlags.NewTask);
                        Android.App.Application.Context.StartActivity(i);
                    });
                    ad.SetButton2("Close", (a, b) => { return; });
                    ad.Show();

                }
            }
            catch (Exception ex)
            {
                ErrorLogging.LogError("StartMenuVM::CmdWiFiFrameClicked failed. " + ex.Message);
            }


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
                ErrorLogging.LogError("StartMenuVM::OnNavigatedTo failed. " + ex.Message);
            }
        }
        public ICommand OnNavigatedFromCommand => new Command(OnNavigatedFrom);
        /// <summary>
        /// Clearing the static selection means any PLC chosen earlier does not carry over once the
        /// user moves on from the start menu.
        /// </summary>
        public override void OnNavigatedFrom()
        {
            try
            {
                base.OnNavigatedFrom();

                ClickPLC.SelectedPLC = null;
            }
            catch (Exception ex)
            {
                ErrorLogging.LogError("StartMenuVM::OnNavigatedFrom failed. " + ex.Message);
            }
        }
        /// <summary>
        /// The Bluetooth LE entry point read by CmdBLEFrameClicked.
        /// </summary>
        private readonly IBluetoothLE ble;
    }
}
