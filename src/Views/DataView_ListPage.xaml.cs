/*
 * Hosts the data-view list page: the injected view model becomes its binding context, and each
 * time the page appears or disappears it runs that model's navigated-to or navigated-from command.
 */
namespace RemotePLC.Views;

public partial class DataView_ListPage : ContentPage
{
	public DataView_ListPage(RemotePLC.ViewModels.DataViewVM.DataView_ListPageVM vm)
	{
		InitializeComponent();
		BindingContext = vm;
	}

	protected override void OnAppearing()
	{
		base.OnAppearing();
		((RemotePLC.ViewModels.DataViewVM.DataView_ListPageVM)BindingContext).OnNavigatedToCommand.Execute(null);
	}

	protected override void OnDisappearing()
	{
		base.OnDisappearing();
		((RemotePLC.ViewModels.DataViewVM.DataView_ListPageVM)BindingContext).OnNavigatedFromCommand.Execute(null);
	}
}
