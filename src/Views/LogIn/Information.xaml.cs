/*
 * Binds the Information page to its injected InformationVM and hands the page's appearing and
 * disappearing to the model's navigated-to and navigated-from commands.
 */
namespace RemotePLC.Views.LogIn;

public partial class Information : ContentPage
{
	public Information(RemotePLC.ViewModels.LogInVM.InformationVM vm)
	{
		InitializeComponent();
		BindingContext = vm;
	}

	protected override void OnAppearing()
	{
		base.OnAppearing();
		((RemotePLC.ViewModels.LogInVM.InformationVM)BindingContext).OnNavigatedToCommand.Execute(null);
	}

	protected override void OnDisappearing()
	{
		base.OnDisappearing();
		((RemotePLC.ViewModels.LogInVM.InformationVM)BindingContext).OnNavigatedFromCommand.Execute(null);
	}
}
