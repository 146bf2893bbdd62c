using RemotePLC.CustomRenderer;
using CommunityToolkit.Maui.Core.Platform;
using CommunityToolkit.Maui.Views;

namespace RemotePLC.PopupViews;

public partial class DataViewEditPopup : Popup
{
    public DataViewEditPopup(PopupViewModels.DataViewEditPopupVM popupViewModel)
    {
        InitializeComponent();
        this.BindingContext = popupViewModel;

        // This handler is attached here and is never removed in this class.
        DeviceDisplay.Current.MainDisplayInfoChanged += Current_MainDisplayInfoChanged;
        // MainDisplayInfo.Width is in physical pixels, so dividing by Density gives
        // device-independent units for WidthRequest. For example, 1080 px at density 2.75 is about
        // 393 units, and 90% of that is about 354.
        StackPortMode.WidthRequest = DeviceDisplay.Current.MainDisplayInfo.Width / DeviceDisplay.Current.MainDisplayInfo.Density * 0.9;
        StackLandscpeMode.WidthRequest = DeviceDisplay.Current.MainDisplayInfo.Width / DeviceDisplay.Current.MainDisplayInfo.Density * 0.7;
        StackPortMode.IsVisible = DeviceDisplay.Current.MainDisplayInfo.Orientation == DisplayOrientation.Portrait;
        StackLandscpeMode.IsVisible = DeviceDisplay.Current.MainDisplayInfo.Orientation == DisplayOrientation.Landscape;
    }

    private void Current_MainDisplayInfoChanged(object? sender, DisplayInfoChangedEventArgs e)
    {
        // An open soft keyboard can cover the resized layout after a rotation, so it is dismissed
        // first. The hide call is not awaited.
        if (SystemKeyboardEntry.IsSoftKeyboardShowing())
        {
            SystemKeyboardEntry.HideKeyboardAsync(CancellationToken.None);
        }

        // Only the stack that becomes visible gets a new width. Other orientation values change
        // nothing.
        if (e.DisplayInfo.Orientation == DisplayOrientation.Landscape)
        {
            StackLandscpeMode.WidthRequest = DeviceDisplay.Current.MainDisplayInfo.Width / DeviceDisplay.Current.MainDisplayInfo.Density * 0.7;
            StackPortMode.IsVisible = false;
            StackLandscpeMode.IsVisible = true;
        }
        else if (e.DisplayInfo.Orientation == DisplayOrientation.Portrait)
        {
            StackPortMode.WidthRequest = DeviceDisplay.Current.MainDisplayInfo.Width / DeviceDisplay.Current.MainDisplayInfo.Density * 0.9;
            StackLandscpeMode.IsVisible = false;
            StackPortMode.IsVisible = true;
        }
    }

    private void OnEditorTextChanged(object? sender, EventArgs e)
    {
        ((PopupViewModels.DataViewEditPopupVM)this.BindingContext).EntryValueChangedCommand.Execute(e);
    }

    private async void OnCloseButtonClicked(object sender, EventArgs e)
    {
        await CloseAsync();
    }

    private async void OnWriteButtonClicked(object sender, EventArgs e)
    {
        // The popup stays open when the view model returns false.
        if (await ((PopupViewModels.DataViewEditPopupVM)this.BindingContext).OnCommandOK(e))
        {
            await CloseAsync();
        }
    }
}
