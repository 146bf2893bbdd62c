/*
 * A popup that sizes its layout to the screen, passes editor text changes to its view model and
 * closes when the close button is tapped or after the view model's write finishes.
 */
using CommunityToolkit.Maui.Views;
using RemotePLC.PopupViewModels;

namespace RemotePLC.PopupViews;

public partial class QR_WriteValuePopup : Popup
{
	public QR_WriteValuePopup(QR_WriteValuePopupVM popupViewModel)
	{
		InitializeComponent();
		BindingContext = popupViewModel;
		// Pixel width divided by density gives device-independent units; for example, 1080 px at
		// density 3 is 360, so the layout is 324 wide.
		StackPortMode.WidthRequest = DeviceDisplay.Current.MainDisplayInfo.Width / DeviceDisplay.Current.MainDisplayInfo.Density * 0.9;
	}
    async void OnCloseButtonClicked(object sender, EventArgs e)
    {
        await CloseAsync();
    }

    void OnEditorTextChanged(object sender, EventArgs e)
    {
        ((QR_WriteValuePopupVM)BindingContext).EntryValueChangedCommand.Execute(e);
    }

    async void OnWriteButtonClicked(object sender, EventArgs e)
    {
        // The popup closes after the write has finished.
        await ((QR_WriteValuePopupVM)BindingContext).CmdWriteBtnTapped();
        await CloseAsync();
    }
}
