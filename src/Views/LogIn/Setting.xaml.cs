/*
 * XAML page whose appear and disappear events run the given view model's navigation commands,
 * passing null as the parameter.
 */
namespace RemotePLC.Views.LogIn;

public partial class Setting : ContentPage
{
	public Setting(ViewModels.LogInVM.SettingVM vm)
	{
		InitializeComponent();
        // Both overrides below cast this back to SettingVM, so it must stay that type.
        BindingContext = vm;
    }

    protected override void OnAppearing()
    {
        base.OnAppearing();
        ((ViewModels.LogInVM.SettingVM)BindingContext).OnNavigatedToCommand.Execute(null);
    }

    protected override void OnDisappearing()
    {
        base.OnDisappearing();
        ((ViewModels.LogInVM.SettingVM)BindingContext).OnNavigatedFromCommand.Execute(null);
    }
}
