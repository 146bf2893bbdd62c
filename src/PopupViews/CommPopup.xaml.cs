/*
 * A popup bound to a CommPopupVM that widens some of its stacks to 90% of the screen width, and
 * widens them again when the display changes to portrait. It also listens for MyMessage on the
 * weak-reference messenger. Both tap handlers run a view-model logout routine, then close the
 * popup and clear the selected PLC's reconnect-dialog flag. The project-update path also sends
 * "BackToWiFiPage" before it closes. A "CloseReconnectDialogForcefully" message closes the popup
 * the same way, and every handler logs exceptions instead of throwing them.
 */
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Maui.Devices;
using RemotePLC.Messages;
using RemotePLC.Models;
using RemotePLC.PopupViewModels;
using RemotePLC.Utilities;

namespace RemotePLC.PopupViews;

public partial class CommPopup : CommunityToolkit.Maui.Views.Popup, IRecipient<MyMessage>
{
    public CommPopup(CommPopupVM popupViewModel)
	{
		InitializeComponent();
        BindingContext = popupViewModel;
       
        if (DeviceDisplay.Current.MainDisplayInfo.Orientation == DisplayOrientation.Portrait)
        {
            // Width is in pixels, so dividing by Density gives device-independent units. For
            // example, 1080 px at density 3 gives 360, and 360 × 0.9 = 324.
            StackIndicatorMode.WidthRequest = DeviceDisplay.Current.MainDisplayInfo.Width / DeviceDisplay.Current.MainDisplayInfo.Density * .9;
            StackLoggingOut.WidthRequest = DeviceDisplay.Current.MainDisplayInfo.Width / DeviceDisplay.Current.MainDisplayInfo.Density * .9;
        }
        DeviceDisplay.Current.MainDisplayInfoChanged += Current_MainDisplayInfoChanged;
        // A closed popup lets go of the display's event and the messages, or they keep it alive.
        Unloaded += (s, e) => { DeviceDisplay.Current.MainDisplayInfoChanged -= Current_MainDisplayInfoChanged; WeakReferenceMessenger.Default.Unregister<MyMessage>(this); };
        // Unlike the two stacks above, stkwidth is sized in every orientation.
        stkwidth.WidthRequest = DeviceDisplay.Current.MainDisplayInfo.Width / DeviceDisplay.Current.MainDisplayInfo.Density * .9;

        // Until this registration, Receive gets no messages. The Unloaded handler removes the
        // registration.
        WeakReferenceMessenger.Default.Register<MyMessage>(this);
    }

    private void Current_MainDisplayInfoChanged(object? sender, DisplayInfoChangedEventArgs e)
    {
        // A change to landscape leaves the widths as they were. stackCommAndroid is only resized
        // here, not in the constructor.
        if (e.DisplayInfo.Orientation == DisplayOrientation.Portrait)
        {
            stackCommAndroid.WidthRequest = DeviceDisplay.Current.MainDisplayInfo.Width / DeviceDisplay.Current.MainDisplayInfo.Density * .9;
            StackIndicatorMode.WidthRequest = DeviceDisplay.Current.MainDisplayInfo.Width / DeviceDisplay.Current.MainDisplayInfo.Density * .9;
            StackLoggingOut.WidthRequest = DeviceDisplay.Current.MainDisplayInfo.Width / DeviceDisplay.Current.MainDisplayInfo.Density * .9;
        }
    }

    private async void OnPrjctUpdte(object sender, EventArgs e)
    {
        try
        {
            // The cast expects BindingContext to still be the CommPopupVM set in the constructor.
            // If the cast fails, the catch below logs the error.
            await ((CommPopupVM)BindingContext).OnLblLogoutCmd(e);
                      
            // The message is sent before the popup closes, so recipients get it while this popup
            // is still open.
            WeakReferenceMessenger.Default.Send(new MyMessage("BackToWiFiPage"));
            await this.CloseAsync();

            // The flag is cleared only when a PLC is selected.
            if (ClickPLC.SelectedPLC != null)
            {
                ClickPLC.SelectedPLC.bIsReconnectDlgOpen = false;
            }
           
        }
        catch (Exception ex)
        {
            ErrorLogging.LogError("CommPopup::OnPrjctUpdte" + ex.Message, "");
        }
    }

    /// <summary>
    /// Event handler for logout click event.
    /// </summary>
    private async void LogoutClicked(object sender, EventArgs e)
    {
        try
        {
            //Call ViewModel Tapped Method to Logout
          await  ((CommPopupVM)BindingContext).LblLogoutTapped(e);
            //Close this dialog as Soon as the PLC Gets Logged out.
            await this.CloseAsync();
            if (ClickPLC.SelectedPLC != null)
            {
                ClickPLC.SelectedPLC.bIsReconnectDlgOpen = false;
            }
        }
        catch (Exception ex)
        {
            ErrorLogging.LogError("CommPopup::LogoutClicked failed. " + ex.Message, "");
        }
    }

    /// <summary>
    /// Runs for every MyMessage sent; only the forceful-close value has any effect here.
    /// </summary>
    public async void Receive(MyMessage message)
    {
        try
        {
            if (message.Value == "CloseReconnectDialogForcefully")
            {
                // Awaited, so the flag below is cleared only once the popup has closed.
                await this.CloseAsync();
                if (ClickPLC.SelectedPLC != null)
                {
                    ClickPLC.SelectedPLC.bIsReconnectDlgOpen = false;
                }
            }          
        }
        catch (Exception ex)
        {
            ErrorLogging.LogError("CommPopup::Receive failed. " + ex.Message, "");
        }
    
    }
}
