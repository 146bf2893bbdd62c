// Stand-in for CommunityToolkit.Maui's Popup and ShowPopupAsync: a popup is shown as a modal page.
using Microsoft.Maui.Controls;
using Microsoft.Maui.ApplicationModel;

namespace CommunityToolkit.Maui.Views
{
	public class Popup : ContentView
	{
		public static readonly BindableProperty CanBeDismissedByTappingOutsideOfPopupProperty =
			BindableProperty.Create(nameof(CanBeDismissedByTappingOutsideOfPopup), typeof(bool), typeof(Popup), true);

		internal PopupPage HostPage;

		public bool CanBeDismissedByTappingOutsideOfPopup
		{
			get => (bool)GetValue(CanBeDismissedByTappingOutsideOfPopupProperty);
			set => SetValue(CanBeDismissedByTappingOutsideOfPopupProperty, value);
		}

		public void Close(object result = null) => _ = CloseAsync(result);

		public async Task CloseAsync(object result = null, CancellationToken token = default)
		{
			var page = Interlocked.Exchange(ref HostPage, null);
			if (page == null)
			{
				return;
			}
			var navigation = page.Owner.Navigation;
			await MainThread.InvokeOnMainThreadAsync(async () =>
			{
				if (navigation.ModalStack.LastOrDefault() == page)
				{
					await navigation.PopModalAsync(false);
				}
			});
			page.Result.TrySetResult(result);
		}
	}

	sealed class PopupPage : ContentPage
	{
		public readonly Page Owner;
		public readonly TaskCompletionSource<object> Result = new(TaskCreationOptions.RunContinuationsAsynchronously);

		public PopupPage(Page owner, Popup popup)
		{
			Owner = owner;
			Content = popup;
		}

		protected override bool OnBackButtonPressed()
		{
			if (((Popup)Content).CanBeDismissedByTappingOutsideOfPopup)
			{
				((Popup)Content).Close();
			}
			return true;
		}
	}

	public static class PopupExtensions
	{
		public static async Task<object> ShowPopupAsync(this Page page, Popup popup)
		{
			var host = popup.HostPage = new PopupPage(page, popup);
			await page.Navigation.PushModalAsync(host, false);
			return await host.Result.Task;
		}
	}
}
