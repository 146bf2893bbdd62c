// Stand-in for CommunityToolkit.Maui's Toast: a shown text is raised on Shown and kept in History.
using CommunityToolkit.Maui.Core;

namespace CommunityToolkit.Maui.Core
{
	public enum ToastDuration
	{
		Short,
		Long
	}

	public interface IToast
	{
		Task Show(CancellationToken token = default);
	}
}

namespace CommunityToolkit.Maui.Alerts
{
	public class Toast : IToast
	{
		static readonly List<string> history = new();
		readonly string text;

		Toast(string text) => this.text = text;

		public static event Action<string> Shown;

		public static IReadOnlyList<string> History
		{
			get { lock (history) return history.ToArray(); }
		}

		/// <summary>
		/// Duration and text size are ignored here; the toolkit's toast uses both.
		/// </summary>
		public static IToast Make(string text, ToastDuration duration = ToastDuration.Short, double textSize = 14) => new Toast(text);

		public Task Show(CancellationToken token = default)
		{
			lock (history) history.Add(text);
			Shown?.Invoke(text);
			return Task.CompletedTask;
		}
	}
}
