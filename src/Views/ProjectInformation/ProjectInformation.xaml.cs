namespace RemotePLC.Views.ProjectInformation;

#region Usings

using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;
using ViewModels.ProjectInformationVM;

#endregion

/// <summary>
/// Represents the project information page.
/// </summary>
[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class ProjectInformation : ContentPage
{
    /// <summary>
    /// Initializes a new instance of the <see cref="ProjectInformation"/> class.
    /// </summary>
    /// <param name="vm">The project information view model.</param>
    public ProjectInformation(ProjectInformationVM vm)
    {
        InitializeComponent();

        // Setting the context after InitializeComponent means XAML bindings resolve against this
        // view model; OnAppearing and OnDisappearing cast BindingContext back to it and throw if
        // it is replaced by another type.
        this.BindingContext = vm;
    }

    /// <inheritdoc />
    protected override void OnAppearing()
    {
        // The base call runs first, then the view model hears of arrival through its command with
        // no parameter.
        base.OnAppearing();

        ((ProjectInformationVM) BindingContext).OnNavigatedToCommand.Execute(null);
    }

    /// <inheritdoc />
    protected override void OnDisappearing()
    {
        base.OnDisappearing();

        ((ProjectInformationVM) BindingContext).OnNavigatedFromCommand.Execute(null);
    }
}
