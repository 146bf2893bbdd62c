/*
 * Binds the Browse_WiFi page to its injected Browse_WiFi_VM, running the model's navigated-to
 * command when the page appears and its navigated-from command when it disappears.
 */
namespace RemotePLC.Views.LogIn;

public partial class Browse_WiFi : ContentPage
{
	public Browse_WiFi(RemotePLC.ViewModels.LogInVM.Browse_WiFi_VM vm)
	{
		InitializeComponent();
		BindingContext = vm;
	}

	protected override void OnAppearing()
	{
		base.OnAppearing();
		((RemotePLC.ViewModels.LogInVM.Browse_WiFi_VM)BindingContext).OnNavigatedToCommand.Execute(null);
	}

	protected override void OnDisappearing()
	{
		base.OnDisappearing();
		((RemotePLC.ViewModels.LogInVM.Browse_WiFi_VM)BindingContext).OnNavigatedFromCommand.Execute(null);
	}
}
