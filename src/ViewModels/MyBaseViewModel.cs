/*
 * OnNavigatedTo registers the view model with WeakReferenceMessenger and records it as the shown
 * one, so Receive does work only in that instance. Receive maps each message name to a connection
 * flag, a read-thread call, or UI work posted to the main thread. A per-instance IsNavigating flag
 * keeps jumps and back steps from overlapping. The static openDialog and closeDialog flags form
 * one guard for the whole app. Connection and project messages fill the shared CommPopupVM and
 * show one CommPopup at a time, guarded by a flag on the selected PLC.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Messaging;
using RemotePLC.Messages;
using RemotePLC.Models;
using RemotePLC.PopupViewModels;
using RemotePLC.PopupViews;
using RemotePLC.Resources;
using RemotePLC.Utilities;
using CommunityToolkit.Maui.Views;

namespace RemotePLC.ViewModels
{
    /// <summary>
    /// Base of every page's view model: page lifecycle, navigation, the navigation and dialog
    /// guards, and the app's messages (connection state, reads, back), which only the view model
    /// of the page shown last handles.
    /// </summary>
    public class MyBaseViewModel : ObservableObject, IRecipient<MyMessage>
    {
        /// <summary>
        /// Set in OnNavigatedTo and never cleared, so it keeps pointing at the last page shown even
        /// after that page is left.
        /// </summary>
        private static MyBaseViewModel shownViewModel;
        /// <summary>
        /// One flag for all view models: openDialog sets it only when it is clear, and closeDialog
        /// clears it.
        /// </summary>
        private static bool bIsDialogOpen;

        // True while the ping to the PLC succeeds.
        public static bool bIsPLCConnected;

        /// <summary>
        /// Shared popup state. ShowCommPopup fills its labels and visibility flags before it shows
        /// CommPopup.
        /// </summary>
        protected readonly CommPopupVM commPopupVM;

        /// <summary>
        /// Falls back to Light when there is no current application. OnPageLoad replaces it.
        /// </summary>
        public AppTheme AppTheme { get; private set; } = Application.Current?.RequestedTheme ?? AppTheme.Light;

        /// <summary>
        /// Kept per instance, so it only blocks navigation started from this view model.
        /// </summary>
        public bool IsNavigating { get; private set; }

        public MyBaseViewModel(CommPopupVM commPopupVM)
        {
            this.commPopupVM = commPopupVM;
        }

        public virtual void OnPageLoad(AppTheme AppTheme)
        {
            this.AppTheme = AppTheme;
        }

        public virtual void OnNavigatedTo()
        {
            shownViewModel = this;
            // WeakReferenceMessenger throws if the same recipient registers twice, so the check is
            // needed when a page is shown again.
            if (!WeakReferenceMessenger.Default.IsRegistered<MyMessage>(this))
            {
                WeakReferenceMessenger.Default.Register<MyMessage>(this);
            }
            // The theme may have changed while the page was away.
            if (Application.Current != null && Application.Current.RequestedTheme != AppTheme)
            {
                OnPageLoad(Application.Current.RequestedTheme);
            }
        }

        public virtual void OnNavigatedFrom()
        {
        }

        public virtual void StartReadThread()
        {
        }

        public virtual void StopReadThread()
        {
        }

        /// <summary>
        /// Takes or releases this view model's navigation guard; taking it fails while it is held.
        /// </summary>
        public bool SetNavigating(bool value)
        {
            // e.g. a second tap during a running jump finds IsNavigating true and gets false, so
            // it does nothing.
            if (value && IsNavigating)
            {
                return false;
            }
            // Releasing always succeeds, even when the guard was not held.
            IsNavigating = value;
            return true;
        }

        /// <summary>
        /// Returns true only to the caller that takes the guard. Another call before closeDialog
        /// gets false.
        /// </summary>
        public static bool openDialog()
        {
            if (bIsDialogOpen)
            {
                return false;
            }
            bIsDialogOpen = true;
            return true;
        }

        public static void closeDialog()
        {
            bIsDialogOpen = false;
        }

        public static bool isDialogOpen()
        {
            return bIsDialogOpen;
        }

        public async Task OnPageJump(string route, Dictionary<string, object> parameters = null)
        {
            if (!SetNavigating(true))
            {
                return;
            }
            try
            {
                // Shell gets an empty dictionary rather than null when no parameters are given.
                await Shell.Current.GoToAsync(route, parameters ?? new Dictionary<string, object>());
            }
            catch (Exception ex)
            {
                ErrorLogging.LogError("MyBaseViewModel::OnPageJump failed. " + ex.Message);
            }
            // Reached after success or after a logged failure, so a failed jump never leaves
            // navigation blocked.
            SetNavigating(false);
        }

        public async Task DoGoBackAsync()
        {
            // ".." pops one level. Exceptions go to the caller.
            await Shell.Current.GoToAsync("..");
        }

        /// <summary>
        /// Goes back one page, unless a login or reconnect is running.
        /// </summary>
        public virtual async void BackTapped()
        {
            // The login flag is checked first, so a blocked back never takes the navigation guard.
            if (!Constant.bIsBackToBePerformed || !SetNavigating(true))
            {
                return;
            }
            try
            {
                await DoGoBackAsync();
            }
            catch (Exception ex)
            {
                ErrorLogging.LogError("MyBaseViewModel::BackTapped failed. " + ex.Message);
            }
            SetNavigating(false);
        }

        public void Receive(MyMessage message)
        {
            // Every registered view model gets each message, and all but the shown one return
            // here.
            if (shownViewModel != this)
            {
                return;
            }
            // A name that no case matches is ignored.
            switch (message.Value)
            {
                case "PingStatus":
                    bIsPLCConnected = true;
                    break;
                case "PingTimeout":
                    bIsPLCConnected = false;
                    break;
                case "StartReadDataFromPLC":
                    StartReadThread();
                    break;
                case "StopReadDataFromPLC":
                    StopReadThread();
                    break;
                case "ConnectionLost":
                case "Reconnecting":
                    bIsPLCConnected = false;
                    // Posted to the main thread because the popup changes the UI.
                    MainThread.BeginInvokeOnMainThread(() => ShowCommPopup(message.Value));
                    break;
                case "ProjUpdated":
                case "ProjChange":
                    MainThread.BeginInvokeOnMainThread(() => ShowCommPopup(message.Value));
                    break;
                case "BackToWiFiPage":
                    MainThread.BeginInvokeOnMainThread(BackToBrowsePage);
                    break;
                case "SystemBackPressed":
                    // System back goes through the same guards as the back button.
                    MainThread.BeginInvokeOnMainThread(BackTapped);
                    break;
            }
        }

        /// <summary>
        /// Shows CommPopup in the state the message calls for: the connection error with Logout
        /// and Reconnect, the reconnecting indicator, or the project update with Relogin.
        /// </summary>
        private async void ShowCommPopup(string state)
        {
            try
            {
                bool iOS = DeviceInfo.Current.Platform == DevicePlatform.iOS;
                bool lost = state == "ConnectionLost";
                // True for ProjUpdated and ProjChange, the two handled names that start with
                // "Proj".
                bool project = state.StartsWith("Proj");
                commPopupVM.LblComm = AppResource.MessageID_26;
                commPopupVM.LblProjectUpdate = state == "ProjChange" ? AppResource.MessageID_36 : AppResource.MessageID_27;
                commPopupVM.LblRelogin = AppResource.MessageID_30;
                commPopupVM.IsVisibleCommErrorDialogiOS = lost && iOS;
                commPopupVM.IsVisibleCommErrorDialogAndroid = lost && !iOS;
                // Reconnecting shows the loading dialog and turns its spinner on. Every other
                // state turns both off.
                commPopupVM.IsVisibleLoadingIndicatorDialog = commPopupVM.IsRefreshingIndicator = state == "Reconnecting";
                commPopupVM.IsVisibleProjectUpdateDialogiOS = project && iOS;
                commPopupVM.IsVisibleProjectUpdateDialogAndroid = project && !iOS;
                commPopupVM.IsVisibleIndicator = commPopupVM.IsRefreshingIndicatorForLogout = false;

                var plc = ClickPLC.SelectedPLC;
                // The popup state is set before this check, so a later message still changes
                // commPopupVM while only one popup is shown.
                if (plc == null || plc.bIsReconnectDlgOpen)
                {
                    return;
                }
                plc.bIsReconnectDlgOpen = plc.IsAlertVisible = true;
                await Application.Current.MainPage.ShowPopupAsync(new CommPopup(commPopupVM));
                // Reset once ShowPopupAsync completes, that is, when the popup closes.
                plc.IsAlertVisible = false;
            }
            catch (Exception ex)
            {
                ErrorLogging.LogError("MyBaseViewModel::ShowCommPopup failed. " + ex.Message);
            }
        }

        /// <summary>
        /// Logs out and returns to the browse page of the current mode.
        /// </summary>
        private async void BackToBrowsePage()
        {
            try
            {
                if (ClickPLC.SelectedPLC != null)
                {
                    // Logs out only when a PLC is selected.
                    ClickPLC.OnLogout();
                }
                var stack = Shell.Current.Navigation.NavigationStack;
                string browse = Constant.APPMODE == Constant.AppMode.ModeBLE ? "Browse_BLE" : "Browse_WiFi";
                // Takes the last matching page, the one nearest the top.
                int index = stack.ToList().FindLastIndex(p => p != null && p.GetType().Name == browse);
                // Each ".." first pops an open modal page (a popup) before the pages below it.
                int pops = Shell.Current.Navigation.ModalStack.Count + stack.Count - 1 - index;
                // e.g. stack [root, Browse_BLE, Menu, DataView] with no modal page gives index 1
                // and pops 0 + 4 - 1 - 1 = 2, so the route is "../..". A browse page that is not
                // found (-1) or is the root (0) leaves the stack as it is.
                if (index > 0 && pops > 0)
                {
                    await Shell.Current.GoToAsync(string.Join("/", Enumerable.Repeat("..", pops)));
                }
            }
            catch (Exception ex)
            {
                ErrorLogging.LogError("MyBaseViewModel::BackToBrowsePage failed. " + ex.Message);
            }
        }
    }
}
