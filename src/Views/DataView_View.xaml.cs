/*
 * Code-behind for a page bound to DataView_ViewVM. It builds item templates for a list view and a
 * collection view, and swaps between portrait and landscape layouts on resize. It also forwards
 * appearing and disappearing to the view model's navigation commands.
 */
using RemotePLC.ViewModels.DataViewVM;

namespace RemotePLC.Views;
[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class DataView_View : ContentPage
{
    private sealed partial class PageState
    {
        public PageState()
        {
        }
    }
    public DataView_View(DataView_ViewVM vm)
    {
        InitializeComponent();
        IOSLstView.ItemTemplate = CreateDataItemTemplate();
        AndroidCollView.ItemTemplate = new DataTemplate(() =>
        {
            // The row is detached from its cell, because a view has one parent and a
            // CollectionView template needs a standalone view.
            var cell = CreateDataItemCell();
            View row = cell.View;
            cell.View = null;
            row.SetBinding(IsEnabledProperty, "IsEnabledViewCell");
            return row;
        });
        this.BindingContext = vm;
    }
    protected override void OnSizeAllocated(double width, double height)
    {
        base.OnSizeAllocated(width, height);

        // Only height strictly greater than width counts as portrait, so a square size shows the
        // landscape layout.
        bool isPortrait = height > width;
        stkPortraitMode.IsVisible = isPortrait;
        stackLandscape.IsVisible = !isPortrait;

        if (DeviceDisplay.MainDisplayInfo.Orientation == DisplayOrientation.Portrait)
        {
            // Pixels divided by density give device-independent units; 1080 px at density 3 gives
            // 360, so the frame is capped at 180.
            DataViewListFrame.MaximumWidthRequest = DeviceDisplay.Current.MainDisplayInfo.Width / DeviceDisplay.Current.MainDisplayInfo.Density * 0.5;
        }

        // Removed first, so each layout pass leaves one handler and not one more.
        DeviceDisplay.Current.MainDisplayInfoChanged -= Current_MainDisplayInfoChanged;
        DeviceDisplay.Current.MainDisplayInfoChanged += Current_MainDisplayInfoChanged;
    }
    private void Current_MainDisplayInfoChanged(object sender, DisplayInfoChangedEventArgs e)
    {

    }
    protected override void OnAppearing()
    {
        base.OnAppearing();

        ((DataView_ViewVM)this.BindingContext).OnNavigatedToCommand.Execute(null);
        AndroidCollView.IsVisible = true;
        IOSLstView.IsVisible = false; 
    }
    protected override void OnDisappearing()
    {
        base.OnDisappearing();
       ((DataView_ViewVM)this.BindingContext).OnNavigatedFromCommand.Execute(null);
    }
}
