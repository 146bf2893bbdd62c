/*
 * Code-behind for the login view: it binds the injected LogInPageVM, runs its navigation commands
 * on appear and disappear, clears the native Android backgrounds of both text entries, and hides
 * any open keyboard before handing a click to the view-model login.
 */
using CommunityToolkit.Maui.Core.Platform;
using Microsoft.Maui.Handlers;
using RemotePLC.ViewModels.LogInVM;
namespace RemotePLC.Views.LogIn;

public partial class LogInPage : ContentPage
{

    public LogInPage(LogInPageVM vm)
    {
        InitializeComponent();
        // The casts in the lifecycle and click handlers depend on BindingContext staying this
        // LogInPageVM.
        BindingContext = vm;
    }

    #region Respnsive UI - Will occur after XAML load successfully
    protected override void OnSizeAllocated(double width, double height)
    {
        base.OnSizeAllocated(width, height);
    }
    #endregion

    #region Page Lifecycle Stuff
    protected override void OnAppearing()
    {
        base.OnAppearing();

        ((LogInPageVM)BindingContext).OnNavigatedToCommand.Execute(null);
    }

    protected override void OnDisappearing()
    {
        base.OnDisappearing();
        ((LogInPageVM)BindingContext).OnNavigatedFromCommand.Execute(null);
    }
    #endregion

    #region UpdateKeyBoardIfShowing
    protected override void OnHandlerChanged()
    {
        base.OnHandlerChanged();

        #region ChangeBorder

        // Runs once native handlers exist; nulling each Android EditText background removes the
        // platform's default underline drawing.
        var accntName = entryAccntName.Handler.PlatformView as Android.Widget.EditText;
        var password = entryPassword.Handler.PlatformView as Android.Widget.EditText;
        accntName.Background = null;
        password.Background = null;

        #endregion
    }
    #endregion

    private void Button_Clicked(object sender, EventArgs e)
    {
        // Each entry is checked on its own, so a hide request goes only to an entry whose keyboard
        // is showing.
        if(entryAccntName.IsSoftKeyboardShowing())
        {
            entryAccntName.HideKeyboardAsync(CancellationToken.None);
        }

        if(entryPassword.IsSoftKeyboardShowing())
        {
            entryPassword.HideKeyboardAsync(CancellationToken.None);
        }

        ((LogInPageVM)BindingContext).CommandUserLogin(e);
    }
}
