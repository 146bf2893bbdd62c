/*
 * The start page takes its StartMenuVM from the constructor, and the lifecycle overrides cast the
 * binding context back to that type, so it must remain a StartMenuVM.
 */
namespace RemotePLC.Views;

public partial class StartMenu : ContentPage
{
	public StartMenu(RemotePLC.ViewModels.LogInVM.StartMenuVM vm)
	{
		InitializeComponent();
		BindingContext = vm;
	}

	protected override void OnAppearing()
	{
		base.OnAppearing();
		((RemotePLC.ViewModels.LogInVM.StartMenuVM)BindingContext).OnNavigatedToCommand.Execute(null);
	}

	protected override void OnDisappearing()
	{
		base.OnDisappearing();
		((RemotePLC.ViewModels.LogInVM.StartMenuVM)BindingContext).OnNavigatedFromCommand.Execute(null);
	}
}
