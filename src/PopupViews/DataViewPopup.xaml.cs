/*
 * Shows a popup whose width follows the screen and closes when a broadcast message asks it to. The
 * constructor binds the view model, sizes the popup for the current orientation, then subscribes
 * to display changes and the messenger. The display handler resizes on rotation, and Receive
 * closes the popup and clears the selected PLC's reconnect-dialog flag.
 */
using CommunityToolkit.Maui.Views;
using CommunityToolkit.Mvvm.Messaging;
using RemotePLC.Messages;
using RemotePLC.Models;
using RemotePLC.PopupViewModels;

namespace RemotePLC.PopupViews;

public partial class DataViewPopup : Popup, IRecipient<MyMessage>
{
	public DataViewPopup(DataViewPopupVM popupViewModel)
	{
		InitializeComponent();
		BindingContext = popupViewModel;
        DeviceDisplay.Current.MainDisplayInfoChanged += Current_MainDisplayInfoChanged;
        // A closed popup lets go of the display's event and the messages, or they keep it alive.
        Unloaded += (s, e) => { DeviceDisplay.Current.MainDisplayInfoChanged -= Current_MainDisplayInfoChanged; WeakReferenceMessenger.Default.Unregister<MyMessage>(this); };
        if (DeviceDisplay.Current.MainDisplayInfo.Orientation == DisplayOrientation.Landscape)
        {
            // Width is in pixels, so dividing by density gives device-independent units: 2400 px
            // at density 3 is 800, times 0.8 gives 640.
            stackpopup.WidthRequest = DeviceDisplay.Current.MainDisplayInfo.Width / DeviceDisplay.Current.MainDisplayInfo.Density * 0.8;
        }
        else
        {
            stackpopup.WidthRequest = DeviceDisplay.Current.MainDisplayInfo.Width / DeviceDisplay.Current.MainDisplayInfo.Density * 0.9;
        }
        WeakReferenceMessenger.Default.Register<MyMessage>(this);
    }
    private void Current_MainDisplayInfoChanged(object sender, DisplayInfoChangedEventArgs e)
    {
        if (e.DisplayInfo.Orientation == DisplayOrientation.Landscape)
        {
            stackpopup.WidthRequest = DeviceDisplay.Current.MainDisplayInfo.Width / DeviceDisplay.Current.MainDisplayInfo.Density * 0.8;
        }
        else if (e.DisplayInfo.Orientation == DisplayOrientation.Portrait)
        {
            stackpopup.WidthRequest = DeviceDisplay.Current.MainDisplayInfo.Width / DeviceDisplay.Current.MainDisplayInfo.Density * 0.9;
        }
    }
    async void OnCloseButtonClicked(object sender, EventArgs e) => await CloseAsync();
    /// <summary>
    /// Being async void, any exception would escape to the caller, so the body catches and logs it;
    /// other message values are ignored.
    /// </summary>
    public async void Receive(MyMessage message)
    {
        try
        {
            if (message.Value == "CloseReconnectDialogForcefully")
            {
                // CloseAsync is awaited, so the flag below is cleared once the close finishes.
                await CloseAsync();
                if (ClickPLC.SelectedPLC != null)
                {
                    ClickPLC.SelectedPLC.bIsReconnectDlgOpen = false;
                }
            }
        }
        catch (Exception ex)
        {
            Utilities.ErrorLogging.LogError("CommPopup::Receive failed. " + ex.Message, "");
        }
    }
}
