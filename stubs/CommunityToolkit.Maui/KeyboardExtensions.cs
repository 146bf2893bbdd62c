// Stand-in for CommunityToolkit.Maui's KeyboardExtensions: with no screen, the soft keyboard shows while the input has focus.
using Microsoft.Maui;
using Microsoft.Maui.Controls;

namespace CommunityToolkit.Maui.Core.Platform
{
	public static class KeyboardExtensions
	{
		public static bool IsSoftKeyboardShowing(this ITextInput targetView) => targetView is VisualElement { IsFocused: true };

		public static Task<bool> HideKeyboardAsync(this ITextInput targetView, CancellationToken token)
		{
			if (targetView is not VisualElement { IsFocused: true } element)
			{
				return Task.FromResult(false);
			}
			element.Unfocus();
			((IView)element).IsFocused = false;
			return Task.FromResult(true);
		}
	}
}
