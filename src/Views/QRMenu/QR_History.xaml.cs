/*
 * Each time the page appears, it reads every stored row from the selected PLC's database and keeps
 * only rows whose account name matches before binding them. The back image is chosen once, from
 * the theme at construction.
 */
using RemotePLC.Models;
using RemotePLC.Utilities;

namespace RemotePLC.Views.QRMenu;

/// <summary>
/// This account's written scans, newest first.
/// </summary>
public partial class QR_History : ContentPage
{
	public QR_History()
	{
		InitializeComponent();
		ImgBack.Source = Constant.ImgBack(Application.Current.RequestedTheme == AppTheme.Dark);
	}

	protected override async void OnAppearing()
	{
		base.OnAppearing();
		// A failed read is only logged, and the list keeps whatever it showed before.
		try
		{
			List<Models.SQLite.QRHistorySQLite> rows = await ClickPLC.SelectedPLC.DB.GetAllQRHistoryAsync();
			// Higher IDs come first, so rows with IDs 3, 7 and 5 show as 7, 5, 3.
			LstHistory.ItemsSource = rows.Where(x => x.AccountName == ClickPLC.SelectedPLC.AccountName).OrderByDescending(x => x.ID).ToList();
		}
		catch (Exception ex)
		{
			ErrorLogging.LogError("QR_History::OnAppearing failed. " + ex.Message);
		}
	}

	async void OnBackTapped(object sender, EventArgs e)
	{
		await Shell.Current.GoToAsync("..");
	}
}
