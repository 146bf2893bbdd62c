/*
 * Sets the injected QR_ScanResultVM as the binding context and hands each appearance and
 * disappearance of the page to the model's navigated-to and navigated-from commands.
 */
using RemotePLC.ViewModels.QRVM;

namespace RemotePLC.Views.QRMenu;

public partial class QR_ScanResult : ContentPage
{
	public QR_ScanResult(QR_ScanResultVM vm)
	{
		InitializeComponent();
		BindingContext = vm;
	}

	protected override void OnAppearing()
	{
		base.OnAppearing();
		((QR_ScanResultVM)BindingContext).OnNavigatedToCommand.Execute(null);
	}

	protected override void OnDisappearing()
	{
		base.OnDisappearing();
		((QR_ScanResultVM)BindingContext).OnNavigatedFromCommand.Execute(null);
	}
}
