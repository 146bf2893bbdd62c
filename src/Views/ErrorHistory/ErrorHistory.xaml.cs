/*
 * Hosts the ErrorHistory page around its injected ErrorHistoryVM, forwarding each appearance and
 * disappearance of the page to the model's navigated-to and navigated-from commands.
 */
namespace RemotePLC.Views.ErrorHistory;

public partial class ErrorHistory : ContentPage
{
	public ErrorHistory(RemotePLC.ViewModels.ErrorHistoryVM.ErrorHistoryVM vm)
	{
		InitializeComponent();
		BindingContext = vm;
	}

	protected override void OnAppearing()
	{
		base.OnAppearing();
		((RemotePLC.ViewModels.ErrorHistoryVM.ErrorHistoryVM)BindingContext).OnNavigatedToCommand.Execute(null);
	}

	protected override void OnDisappearing()
	{
		base.OnDisappearing();
		((RemotePLC.ViewModels.ErrorHistoryVM.ErrorHistoryVM)BindingContext).OnNavigatedFromCommand.Execute(null);
	}
}
