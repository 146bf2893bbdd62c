using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;
using RemotePLC.Data;

namespace RemotePLC.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DataView_View : ContentPage
    {
    }
}
