/*
 * Sets the injected QR_MainVM as the page's binding context and runs its navigated-to and
 * navigated-from commands as the page appears and disappears.
 */
using RemotePLC.ViewModels.QRVM;

namespace RemotePLC.Views.QRMenu;

public partial class QR_Main : ContentPage
{
	public QR_Main(QR_MainVM vm)
	{
		InitializeComponent();
		BindingContext = vm;
	}

	protected override void OnAppearing()
	{
		base.OnAppearing();
		((QR_MainVM)BindingContext).OnNavigatedToCommand.Execute(null);
	}

	protected override void OnDisappearing()
	{
		base.OnDisappearing();
		((QR_MainVM)BindingContext).OnNavigatedFromCommand.Execute(null);
	}
}
