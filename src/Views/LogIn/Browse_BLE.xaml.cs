/*
 * Binds the Browse_BLE page to its injected Browse_BLE_VM and runs the model's navigated-to
 * command on each appearance and its navigated-from command on each disappearance.
 */
namespace RemotePLC.Views.LogIn;

public partial class Browse_BLE : ContentPage
{
	public Browse_BLE(RemotePLC.ViewModels.LogInVM.Browse_BLE_VM vm)
	{
		InitializeComponent();
		BindingContext = vm;
	}

	protected override void OnAppearing()
	{
		base.OnAppearing();
		((RemotePLC.ViewModels.LogInVM.Browse_BLE_VM)BindingContext).OnNavigatedToCommand.Execute(null);
	}

	protected override void OnDisappearing()
	{
		base.OnDisappearing();
		((RemotePLC.ViewModels.LogInVM.Browse_BLE_VM)BindingContext).OnNavigatedFromCommand.Execute(null);
	}
}
