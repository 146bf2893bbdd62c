/*
 * Binds the Monitor page to its injected MonitorVM, forwards appearing and disappearing to the
 * model's navigation commands, and turns the phone's back button into the model's log-out command.
 */
namespace RemotePLC.Views.MonitorMenu;

public partial class Monitor : ContentPage
{
	public Monitor(RemotePLC.ViewModels.MonitorVM.MonitorVM vm)
	{
		InitializeComponent();
		BindingContext = vm;
	}

	protected override void OnAppearing()
	{
		base.OnAppearing();
		((RemotePLC.ViewModels.MonitorVM.MonitorVM)BindingContext).OnNavigatedToCommand.Execute(null);
	}

	protected override void OnDisappearing()
	{
		base.OnDisappearing();
		((RemotePLC.ViewModels.MonitorVM.MonitorVM)BindingContext).OnNavigatedFromCommand.Execute(null);
	}

	protected override bool OnBackButtonPressed()
	{
		((RemotePLC.ViewModels.MonitorVM.MonitorVM)BindingContext).CmdLogOutFrame.Execute(null);
		// True marks the press as handled, so MAUI does not pop the page itself.
		return true;
	}
}
