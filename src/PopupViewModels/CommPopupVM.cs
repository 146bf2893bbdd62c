/*
 * A view model backs the communication popups with label texts, visibility flags for separate iOS
 * and Android error dialogs, a project-update dialog and two loading indicators, all raising
 * PropertyChanged only when a value really changes. The two logout handlers share one running
 * flag, so a tap while either is running returns false. Each hides its dialogs and shows the
 * logout indicator. The reconnect command branches on ClickPLC.APPSTATE. In PingResume it rebuilds
 * the comm layer, reconnects BLE if needed, logs in and restarts pinging, and any failure brings
 * back the platform's error dialog with a toast. In other states it only shows the reconnecting
 * indicator.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Microsoft.Maui.Platform;
using Plugin.BLE.Abstractions;
using RemotePLC.Resources;
using RemotePLC.FENVOTIXComm;
using RemotePLC.Models;
using RemotePLC.Messages;
using RemotePLC.Utilities;
using System.Windows.Input;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using static RemotePLC.Utilities.Constant;
using Microsoft.Maui.Devices;

namespace RemotePLC.PopupViewModels
{
    /// <summary>
    /// Its state lives in plain fields behind properties that do no validation; which dialog
    /// appears is decided by the handlers below and by DeviceInfo.Current.Platform.
    /// </summary>
    public class CommPopupVM : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged([CallerMemberName] string caller = "") => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(caller));

        /// <summary>
        /// Equals(object, object) copes with null on either side, so setting a label from null to
        /// null raises nothing, while null to "x" assigns and notifies under the caller's property
        /// name; the return value tells whether anything changed.
        /// </summary>
        protected bool SetProperty<T>(ref T field, T newValue, [CallerMemberName] string propertyName = null)
        {
            if (!Equals(field, newValue))
            {
                field = newValue;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
                return true;
            }
            return false;
        }

        string _lblComm, _lblProjectUpdate, _lblRelogin;
        /// <summary>
        /// The iOS and Android variants of each dialog are separate flags; the handlers set only
        /// the one matching the running platform and clear both when hiding.
        /// </summary>
        bool _isVisibleCommErrorDialogiOS, _isVisibleCommErrorDialogAndroid,
            _isVisibleLoadingIndicatorDialog, _isRefreshingIndicator, _isVisibleProjectUpdateDialogiOS, _isVisibleProjectUpdateDialogAndroid;
        public string LblComm
        {
            get { return _lblComm; }
            set { SetProperty(ref _lblComm, value); }
        }
        public string LblProjectUpdate
        {
            get { return _lblProjectUpdate; }
            set { SetProperty(ref _lblProjectUpdate, value); }
        }
        public string LblRelogin
        {
            get { return _lblRelogin; }
            set { SetProperty(ref _lblRelogin, value); }
        }

        public bool IsVisibleCommErrorDialogiOS
        {
            get { return _isVisibleCommErrorDialogiOS; }
            set { SetProperty(ref _isVisibleCommErrorDialogiOS, value);}
        }
        public bool IsVisibleCommErrorDialogAndroid
        {
            get { return _isVisibleCommErrorDialogAndroid; }
            set { SetProperty(ref _isVisibleCommErrorDialogAndroid, value); }
        }
        public bool IsVisibleLoadingIndicatorDialog
        {
            get { return _isVisibleLoadingIndicatorDialog; }
            set { SetProperty(ref _isVisibleLoadingIndicatorDialog, value); }
        }
        public bool IsRefreshingIndicator
        {
            get { return _isRefreshingIndicator; }
            set { SetProperty(ref _isRefreshingIndicator, value); }
        }
        public bool IsVisibleProjectUpdateDialogiOS
        {
            get { return _isVisibleProjectUpdateDialogiOS; }
            set { SetProperty(ref _isVisibleProjectUpdateDialogiOS, value); }
        }
        public bool IsVisibleProjectUpdateDialogAndroid
        {
            get { return _isVisibleProjectUpdateDialogAndroid; }
            set { SetProperty(ref _isVisibleProjectUpdateDialogAndroid, value); }
        }
        bool _isVisibleIndicator, _isRefreshingIndicatorForLogout;
        public bool IsVisibleIndicator
        {
            get { return _isVisibleIndicator; }
            set { SetProperty(ref _isVisibleIndicator, value); }
        }
        public bool IsRefreshingIndicatorForLogout
        {
            get { return _isRefreshingIndicatorForLogout; }
            set { SetProperty(ref _isRefreshingIndicatorForLogout, value); }
        }
        /// <summary>
        /// Shared by LblLogoutTapped and OnLblLogoutCmd, so whichever runs first makes the other
        /// return false until it finishes.
        /// </summary>
        bool bIsCommandLogoutRunning;
        public CommPopupVM() { }
        /// <summary>
        /// Returns false only when a logout run is already under way; otherwise it returns true,
        /// also after a caught exception. It writes 1 to the shared
        /// FENVOTIXComm.nDisconnectDlgSelValue, whereas the non-PingResume reconnect path writes 0,
        /// and it leaves the logout indicator flags set when it returns.
        /// </summary>
        public async Task<bool> LblLogoutTapped(EventArgs e)
        {
            try
            {
                if (bIsCommandLogoutRunning == true) { return false; }

                bIsCommandLogoutRunning = true;
                FENVOTIXComm.FENVOTIXComm.nDisconnectDlgSelValue = 1;
                IsVisibleCommErrorDialogAndroid = false;
                IsVisibleCommErrorDialogiOS = false;
                IsVisibleIndicator = true; IsRefreshingIndicatorForLogout = true;
                // Yields for 100 ms, giving the bindings a chance to show the indicator before
                // navigation is requested.
                await Task.Delay(100);
                // The BackToWiFiPage message goes out only in the PingResume state; in any other
                // state the tap just hides the error dialogs and shows the indicator.
                if (ClickPLC.APPSTATE == ClickPLC.AppState.PingResume)
                    WeakReferenceMessenger.Default.Send(new MyMessage(@"BackToWiFiPage"));

            }

            catch (Exception ex)
            {
                // The running flag is cleared here too, so later taps are not refused.
                ErrorLogging.LogError(@"CommPopupVM::OnLblLogoutTapped failed. " + ex.Message, "");
                bIsCommandLogoutRunning = false;
                return true;
            }

            // Cleared after the await and the message send.
            bIsCommandLogoutRunning = false;
            return true;
        }

        /// <summary>
        /// Unlike LblLogoutTapped, this path clears the indicator flags and the running flag itself
        /// after a 50 ms pause, and it touches the project-update dialogs instead of the comm-error
        /// dialogs.
        /// </summary>
        public async Task<bool> OnLblLogoutCmd(EventArgs e)
        {
            try
            {
                if (bIsCommandLogoutRunning) { return false; }


                IsVisibleProjectUpdateDialogAndroid = false;
                IsVisibleProjectUpdateDialogiOS = false;

                IsVisibleIndicator = true;
                IsRefreshingIndicatorForLogout = true;
                bIsCommandLogoutRunning = true;

                await Task.Delay(50);
            }

            catch (Exception ex)
            {
                ErrorLogging.LogError(@"CommPopupVM::OnLblLogoutTapped failed. " + ex.Message, "");
                bIsCommandLogoutRunning = false;
                return true;
            }

            IsVisibleIndicator = false;
            IsRefreshingIndicatorForLogout = false;
            bIsCommandLogoutRunning = false;
            return true;

        }

        /// <summary>
        /// Each read of the property builds a new Command around the same handler; the handler is
        /// async void, so its failures surface only through its own catch block.
        /// </summary>
        public ICommand LblReconnectTapped => new Command(OnLblReconnectTapped);

        /// <summary>
        /// Only the PingResume state starts a real reconnect. Each failure sets APPSTATE back to
        /// PingResume, so the next tap takes the same path again.
        /// </summary>
        private async void OnLblReconnectTapped()
        {
            try
            {
                if (ClickPLC.APPSTATE == ClickPLC.AppState.PingResume)
                {
                   
                    IsVisibleCommErrorDialogAndroid = false;
                    IsVisibleCommErrorDialogiOS = false;
                    IsVisibleLoadingIndicatorDialog = true;
                    IsRefreshingIndicator = true;
                    // The comm layer is rebuilt only after this three-second wait with the loading
                    // indicator showing.
                    await Task.Delay(3000);

                    ClickPLC.SelectedPLC.InitializeCommLayer();
                    // The BLE connect runs only in BLE mode and only when the device is not
                    // already Connected; other modes go straight to login.
                    if (Constant.APPMODE == Constant.AppMode.ModeBLE && ClickPLC.SelectedPLC.BLEDevice.State != DeviceState.Connected)
                    {
                        if (!await ClickPLC.SelectedPLC.objBLESPPAdapter.ConnectAsync(ClickPLC.SelectedPLC.BLEDevice))
                        {
                            HelperFunc.ShowToast(AppResource.MessageID_32);
                            if (DeviceInfo.Current.Platform == DevicePlatform.iOS)
                            {
                                IsVisibleCommErrorDialogiOS = true;
                                IsVisibleLoadingIndicatorDialog = false;
                                IsRefreshingIndicator = false;
                            }
                            else
                            {
                                IsVisibleCommErrorDialogAndroid = true;
                                IsVisibleLoadingIndicatorDialog = false;
                                IsRefreshingIndicator = false;
                            }
                            // Reset to PingResume so that a second tap on Reconnect takes this
                            // same branch again.
                            ClickPLC.APPSTATE = ClickPLC.AppState.PingResume;
                            return;
                        }
                    }
                    // Any result other than Login_OK counts as a failed reconnect, with the same
                    // toast and dialog as a failed BLE connect.
                    if (await ClickPLC.SelectedPLC.CreateSessionAndLogin() != FENVOTIXComm.FENVOTIXComm.ECommResults.Login_OK)
                    {
                        HelperFunc.ShowToast(AppResource.MessageID_32);
                        if (DeviceInfo.Current.Platform == DevicePlatform.iOS) {
                            IsVisibleCommErrorDialogiOS = true;
                            IsVisibleLoadingIndicatorDialog = false;
                            IsRefreshingIndicator = false; }
                        
                        else
                        {
                            IsVisibleCommErrorDialogAndroid = true;
                            IsVisibleLoadingIndicatorDialog = false;
                            IsRefreshingIndicator = false;
                        }
                        ClickPLC.APPSTATE = ClickPLC.AppState.PingResume;
                        return;
                    }

                    // On success the reconnect dialog is closed by message, both sleep and resume
                    // timestamps go back to DateTime.MinValue, and pinging restarts; the loading
                    // indicator flags are not touched here.
                    WeakReferenceMessenger.Default.Send(new MyMessage(@"CloseReconnectDialogForcefully"));
                    Constant.dtLastSleepTime = Constant.dtLastResumeTime = DateTime.MinValue;
                    ClickPLC.SelectedPLC.BeginPing();
                }
                else
                {
                    // Outside PingResume only the indicator is shown and the disconnect selection
                    // value is set to 0, with no connect or login attempt.
                    ShowReconnectingActivityIndicator();
                    FENVOTIXComm.FENVOTIXComm.nDisconnectDlgSelValue = 0;
                }
            }
            catch (Exception ex)
            {
                ErrorLogging.LogError(@"CommPopupVM::OnLblReconnectTapped failed. " + ex.Message, "");
                // A failed reconnect brings the error dialog back, as a refused login does.
                HelperFunc.ShowToast(AppResource.MessageID_32);
                if (DeviceInfo.Current.Platform == DevicePlatform.iOS)
                    IsVisibleCommErrorDialogiOS = true;
                else
                    IsVisibleCommErrorDialogAndroid = true;
                IsVisibleLoadingIndicatorDialog = false;
                IsRefreshingIndicator = false;
            }
        }

        /// <summary>
        /// Hides both platform error dialogs before turning the loading indicator on.
        /// </summary>
        private void ShowReconnectingActivityIndicator()
        {
            IsVisibleCommErrorDialogiOS = false;
            IsVisibleCommErrorDialogAndroid = false;
            IsVisibleLoadingIndicatorDialog = true;
            IsRefreshingIndicator = true;
        }
    }
}
