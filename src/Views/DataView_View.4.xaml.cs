namespace RemotePLC.Views;

using System.Runtime.CompilerServices;
using CommunityToolkit.Maui.Extensions;
using CommunityToolkit.Maui.Views;
using ICSharpCode.SharpZipLib.Tar;
using RemotePLC.Data;
using RemotePLC.Models;
using RemotePLC.ViewModels;

[Microsoft.Maui.Controls.Xaml.XamlCompilation(Microsoft.Maui.Controls.Xaml.XamlCompilationOptions.Compile)]
[Microsoft.Maui.Controls.Xaml.XamlFilePath("Views\\DataView\\DataView_View.xaml")]
public partial class DataView_View : ContentPage
{
    private sealed partial class PageState
    {
        /// <summary>
        /// Sets nothing, so every field keeps its default or its own initializer, and the page can
        /// create a state object without arguments.
        /// </summary>
        public PageState()
        {
        }
    }
}
